namespace FastWizard
{
    /// <summary>
    /// A game association (Fly Now): the game to start, with its parameters and working folder,
    /// and the configuration (.fcf) or script (.tmc) to run with it. Kept in the settings file
    /// under GameConfigAssociations/&lt;node&gt;/.
    /// </summary>
    public class AssociationData
    {
        public string AssociationName = "";
        public string GamePath = "";
        public string GameParameters = "";
        public string GameWorkingDir = "";
        public string ConfigurationPath = "";

        public void ReadAssociation(ProjectFileMgmt mgmt, string node)
        {
            string path = ProjectFileMgmt.XMLPath(ProjectFileMgmt.HKEY_GAME_ASSOCIATIONS, node);

            AssociationName = mgmt.ReadFileString(path, "AssociationName", "");
            GamePath = mgmt.ReadFileString(path, "GamePath", "");
            GameParameters = mgmt.ReadFileString(path, "GameParameters", "");
            GameWorkingDir = mgmt.ReadFileString(path, "GameWorkingDir", "");
            ConfigurationPath = mgmt.ReadFileString(path, "ConfigurationPath", "");
        }

        public void WriteAssociation(ProjectFileMgmt mgmt, string node)
        {
            string path = ProjectFileMgmt.XMLPath(ProjectFileMgmt.HKEY_GAME_ASSOCIATIONS, node);

            mgmt.WriteFile(path, "AssociationName", AssociationName);
            mgmt.WriteFile(path, "GamePath", GamePath);
            mgmt.WriteFile(path, "GameParameters", GameParameters);
            mgmt.WriteFile(path, "GameWorkingDir", GameWorkingDir);
            mgmt.WriteFile(path, "ConfigurationPath", ConfigurationPath);
        }
    }
}
