using System.IO;
using Core.Services;
using Core.Utils;

namespace Core.Model
{
    /// <summary>
    /// The open project: a work folder that a .wbbs file (a tar of the folder) is saved from and
    /// opened into.
    /// </summary>
    public class SolutionModel : NotifyModel
    {
        string _fullName, _workDir, _workDirTemp;
        bool _isLoaded;

        /// <summary>The .wbbs file; empty until the project is first saved.</summary>
        public string FullName { get => _fullName; set => Set(ref _fullName, value); }
        public string WorkDir { get => _workDir; set => Set(ref _workDir, value); }
        public string WorkDirTemp { get => _workDirTemp; set => Set(ref _workDirTemp, value); }
        public bool IsLoaded { get => _isLoaded; set => Set(ref _isLoaded, value); }

        /// <summary>
        /// Makes a fresh work folder for fullName (null for a new project); unless create is set,
        /// the existing file is unpacked into it.
        /// </summary>
        public void InitSln(string fullName, bool create)
        {
            var name = RandomStringUtil.Create(16);
            WorkDir = Path.Combine(SlnService.TempFolder, name);
            WorkDirTemp = Path.Combine(SlnService.TempFolder, name + "_tmp");
            Directory.CreateDirectory(WorkDir);
            Directory.CreateDirectory(WorkDirTemp);
            if (!create && File.Exists(fullName))
                TarUtil.unstar(fullName, WorkDir);
            FullName = fullName;
            IsLoaded = true;
        }

        /// <summary>Writes the work folder into FullName.</summary>
        public void Save()
        {
            TarUtil.tar(WorkDir, FullName);
        }

        public void Close()
        {
            FileUtil.DirectoryDelete(WorkDir, 5);
            FileUtil.DirectoryDelete(WorkDirTemp, 5);
            FullName = null;
            WorkDir = null;
            WorkDirTemp = null;
            IsLoaded = false;
        }
    }
}
