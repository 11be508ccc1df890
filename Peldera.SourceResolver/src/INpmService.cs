namespace Peldera.SourceResolver
{
    public interface INpmService
    {
        bool IsInstalled();

        void RunInstallCommand(string directory);

        void GeneratePackageLockFile(string directory);

        /// <summary>
        /// The installed tree as package-lock.json records it, nested by dependency.
        /// </summary>
        PackageLockFile GenerateDependencyTree(string directory, bool ignoreDevDependencies);

        /// <summary>
        /// npm's package-lock setting: whether npm writes package-lock.json.
        /// </summary>
        bool GetPackageLockConfigValue(string directory);
    }
}
