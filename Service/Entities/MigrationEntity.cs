namespace BELRAVEL.Migration.Service.Entities
{
    /// <summary>
    /// Something that can be migrated: a workspace library, or a workspace. Its name is its folder's.
    /// </summary>
    public class MigrationEntity
    {
        public string Name { get; set; }
    }
}
