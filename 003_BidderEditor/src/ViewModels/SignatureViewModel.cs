/*
 * Lists the bid parts that can be signed, and copies the ticked ones to a folder. The list is
 * built once, at construction, from the shared GEditorModel. It takes only parts whose 类型 is "明标"
 * and whose 导入状态 is "已导入", each wrapped in 签章文件 with an export tick. Export reads each ticked part
 * from the solution's work folder and writes it under its 文件名称.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Core.Command;
using Core.Model;
using Core.Services;
using Core.Utils;
using Core.ViewModel;
using Prism.Ioc;

namespace BidderEditor.ViewModels
{
    /// <summary>A signable part of the bid, ticked for export.</summary>
    public class 签章文件 : NotifyModel
    {
        bool _isExport;

        public 签章文件(文件组成 file) => 文件组成 = file;

        public 文件组成 文件组成 { get; }

        public bool IsExport { get => _isExport; set => Set(ref _isExport, value); }
    }

    /// <summary>The signature step: the imported 明标 parts, the one signed in SignRegion, and the export.</summary>
    public class SignatureViewModel : RegionViewModelBase
    {
        readonly SlnService _slnService;
        文件组成 _selectedItem;

        private SignatureViewModel(IContainerProvider containerProvider) : base(containerProvider)
        {
            _slnService = containerProvider.Resolve<SlnService>();
            var model = containerProvider.Resolve<GEditorModel>();
            // Parts imported after construction do not appear until a new view model is built.
            签章文件列表 = new ObservableCollection<签章文件>(model.文件组成
                .Where(f => f.类型.Equals("明标") && f.导入状态.Equals("已导入"))
                .Select(f => new 签章文件(f)));
        }

        public ObservableCollection<签章文件> 签章文件列表 { get; }

        public 文件组成 SelectedItem { get => _selectedItem; set => Set(ref _selectedItem, value); }

        /// <summary>
        /// This is computed and raises no change notice of its own. ModelRaisePropertyChanged lets
        /// other code raise it, for example after a row's IsExport changes.
        /// </summary>
        public bool ExportEnable => 签章文件列表.Any(f => f.IsExport);

        public void ModelRaisePropertyChanged(string propertyName) => RaisePropertyChanged(propertyName);

        public RelayCommand ExportCommand => new RelayCommand(ExportHandler, () => ExportEnable);

        /// <summary>Copies the ticked files to a chosen folder.</summary>
        void ExportHandler(object sender)
        {
            using var dialog = new FolderBrowserDialog();
            // If the dialog is cancelled, nothing is copied and no message is shown.
            if (dialog.ShowDialog() != DialogResult.OK) return;
            Export(dialog.SelectedPath);
            _slnService.Success(() => { }, "文件导出成功！", "系统提示");
        }

        public void Export(string folder)
        {
            // The source is the part's relative 文件路径 under WorkDir, and the target is its 文件名称
            // inside the chosen folder.
            foreach (var row in 签章文件列表.Where(f => f.IsExport))
                FileUtil.FileCopy(Path.Combine(_slnService.CurrentSln.WorkDir, row.文件组成.文件路径), Path.Combine(folder, row.文件组成.文件名称));
        }
    }
}
