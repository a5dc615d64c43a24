using System;
using BeldeLix.Console.Comm;

namespace BeldeLix.Console.Solution
{
    /// <summary>
    /// Serializable object with options for RunImport
    /// </summary>
    public class ImportOptions
    {
        /// <summary>
        /// The name of the folder that contains the data to import
        /// </summary>
        public string FolderName { get; set; }
        /// <summary>
        /// The name of the folder that contains the archive data to import
        /// </summary>
        public string FolderHistoName { get; set; }
        /// <summary>
        /// SVG file to import folder sizes from
        /// </summary>
        public string SvgName { get; set; }
        /// <summary>
        /// data size (in bytes) for the new folder 
        /// </summary>
        public int SizeData { get; set; }
        /// <summary>
        /// Index size (in bytes)  for the new folder 
        /// </summary>
        public int SizeIdx { get; set; }
        /// <summary>
        /// use SQL file groups mode
        /// </summary>
        public bool UseSqlFilegroups { get; set; }
        /// <summary>
        /// user for the connection for the import
        /// </summary>
        public string SafeX3Usr { get; set; }
        /// <summary>
        /// password for the connection for the import
        /// </summary>
        public string SafeX3Pwd { get; set; }
        /// <summary>
        /// a folder containing srh files
        /// </summary>
        public string ReferenceFolder { get; set; }
        /// <summary>
        /// a folder to store imported files to be able to compare new and old values
        /// </summary>
        public string CopyFolder { get; set; }
        /// <summary>
        /// no import data into folders
        /// </summary>
        public bool Nodata { get; set; }
        /// <summary>
        /// use DBImport to import files at high speed
        /// </summary>
        public bool UseDbImport { get; set; }
        /// <summary>
        /// delete SVG file at the very end of the creation
        /// </summary>
        public bool DelSvg { get; set; }
        /// <summary>
        /// folders sizes and file growth files sizes computation  follows rules from file sagex3.srf. See [SIZE. ].
        /// </summary>
        public bool SizeFromSrf { get; set; }
        /// <summary>
        /// no supervisor initialisation at the end of data import
        /// </summary>
        public bool NoSupervisorInit { get; set; }
        /// <summary>
        /// only check data import. No folder updating
        /// </summary>
        public bool TestMode { get; set; }
        /// <summary>
        /// only import archive data
        /// </summary>
        public bool OnlyHisto { get; set; }

        // considered runtime definition 
        public string Runtime { get; set; }
        public string RuntimeServername { get; set; }

        public int MaxNumberOfThreads { get; set; } = SolutionHelper.DefaultMaxMultiThreads;
        public bool MultiThreadsMode { get; set; }
    }
}
