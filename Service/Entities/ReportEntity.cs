using System;

namespace BELRAVEL.Migration.Service.Entities
{
    /// <summary>
    /// One line of the migration report.
    /// </summary>
    public class ReportEntity
    {
        public DateTime Time { get; set; } = DateTime.Now;

        /// <summary>
        /// Library or Workspace.
        /// </summary>
        public string Category { get; set; }

        public string Result { get; set; }

        public string Action { get; set; }

        public override string ToString()
        {
            return string.Join("\t", Time, Category, Result, Action);
        }
    }
}
