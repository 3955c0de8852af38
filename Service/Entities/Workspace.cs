namespace BELRAVEL.Migration.Service.Entities
{
    public enum DatabaseTypes
    {
        ODBC,
        Oracle,
        SqlServer
    }

    /// <summary>
    /// A workspace with the library that it uses and its database settings. It is kept as the
    /// settings file of its folder.
    /// </summary>
    public class Workspace : MigrationEntity
    {
        public string Libraries { get; set; }

        public DatabaseTypes DatabaseType { get; set; }

        public string DataSource { get; set; }

        public string DatabaseName { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
