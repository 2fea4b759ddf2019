using System.Linq;

namespace FastWizard
{
    /// <summary>
    /// Provides an interface for Method classes that read and write data to Registry
    /// </summary>
    public abstract class IRegData
    {
        #region Data

        protected ProjectFileMgmt mgmtFile;

        #endregion

        /// <summary>
        /// Reads current data from the registry.
        /// Must be overriden
        /// </summary>
        public abstract void ReadData();

        /// <summary>
        /// Writes dialog back to the registry.
        /// Must be overriden
        /// </summary>
        public abstract void SaveData();

        #region Construction/destruction

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mgmt">Pointer to the ProjectMgmt class that holds the file data</param>
        public IRegData(ProjectFileMgmt mgmt)
        {
            // Set before ReadData is called, so the override can read through it.
            mgmtFile = mgmt;
            // ReadData runs here, before any derived constructor body has run. With a null file
            // nothing is loaded.
            if (mgmt != null)
                ReadData();
        }

        /// <summary>
        /// Denstructor
        /// </summary>
        ~IRegData()
        {
        }

        #endregion
    } // End class
} // End namespace
