/*
 * Backs the main window by wrapping SlnService, its current SolutionModel and a GEditorModel taken
 * from the container, and exposing their flags as bindable properties. The constructor hooks one
 * handler onto the PropertyChanged events of all three objects. That handler re-raises each
 * notification under the same name, so a change inside the service or a model refreshes the
 * wrapper property of the same name here. Wrapper setters skip equal values and write straight
 * through to the owning object, keeping no copy of their own. Commands pass work back to the
 * service, such as opening a full-window view, or open the solution's working folder.
 */
using Core.Command;
using Core.Model;
using Core.UI.Pdf;
using Core.Utils;
using Core.Services;
using log4net;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Shell;
using System.Runtime.CompilerServices;

namespace BidderMaker.ViewModels
{
    public class MainWindowViewModel : BindableBase
    {
        private readonly SlnService _slnService;
        private readonly IContainerProvider _containerProvider;

        private string _title = "招标通电子投标文件制作系统";

        /// <summary>
        /// Turns a property name, which defaults to the calling member's name, into event args and
        /// sends it through the OnPropertyChanged override below.
        /// </summary>
        public void RaisePropertyChanged([CallerMemberName] string propertyName=null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }
        protected override void  OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
        }
        
        
        private MainWindowViewModel(IContainerProvider containerProvider, SlnService slnService,IApplicationCommands applicationCommands)
        {
            _containerProvider = containerProvider;
            _slnService = slnService;
            ApplicationCommands = applicationCommands;

            DelegateCommand<string> openFileDialogCommand = new DelegateCommand<string>(
                    (string path) =>
                    {

                    },

              (string path) =>
              {
                  return true;
              });

            //File Open command
            applicationCommands.OpenCommand.RegisterCommand(openFileDialogCommand);
            // The handler attaches to the SolutionModel instance held at construction, and the
            // same SubPropertyChanged method serves all three sources.
            this._slnService.CurrentSln.PropertyChanged += SubPropertyChanged;
            this._slnService.PropertyChanged += SubPropertyChanged;
            // gModel is resolved here rather than injected, and it must be set before
            // DataNeedUpdate is read.
            gModel = containerProvider.Resolve<GEditorModel>();
            gModel.PropertyChanged += SubPropertyChanged;
        }




        public bool DataNeedUpdate
        {
            get { return gModel.DataNeedUpdate; }
            set
            {
                // An equal value returns early, so the model is written only when the value really
                // changes.
                if (DataNeedUpdate == value)
                {
                    return;
                }
                gModel.DataNeedUpdate = value;
            }
        }

        /// <summary>
        /// Forwards the name unchanged. For example, the service raising ShowDialog makes this view
        /// model raise ShowDialog, which matches the wrapper below. Names with no matching property
        /// here are still re-raised.
        /// </summary>
        void SubPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            RaisePropertyChanged(e.PropertyName);
        }

        private IApplicationCommands _applicationCommands;

        private string ag = "版本号：V1.0.0      技术支持单位：示例软件有限公司   24小时服务电话：400 000 0000";

        public IApplicationCommands ApplicationCommands
        {
            get { return _applicationCommands; }
            set
            {
                if (!Equals(_applicationCommands, value))
                {
                    _applicationCommands = value;
                    OnPropertyChanged(nameof(ApplicationCommands));
                }
            }
        }



        public string Title
        {
            get { return _title; }
            set
            {
                // This ordinal check repeats the equality test inside SetProperty, so Title raises
                // an event only when the text differs.
                if (!string.Equals(_title, value, System.StringComparison.Ordinal))
                {
                    SetProperty(ref _title, value, nameof(Title));
                }
            }
        }


        public string Logo
        {
            get
            {
                // Returns null when no region configuration is registered.
                if (RegionCofigLocator.Current != null)
                {
                    return RegionCofigLocator.Current.Logo();
                }
                return null;
            }

        }

        public SolutionModel CurrentSln
        {
            get
            {
                return _slnService.CurrentSln;
            }
        }

        public bool IsDebug
        {
            get
            {
                return false;
            }
        }

        public bool IsLoaded
        {
            get
            {
                // Bindings refresh because the IsLoaded notification from the SolutionModel is
                // forwarded under the same name.
                return _slnService.CurrentSln.IsLoaded;
            }
        }

        public bool ShowDialog
        {
            get
            {
                return _slnService.ShowDialog;
            }
            set
            {
                if (ShowDialog == value)
                {
                    return;
                }
                // The setter raises no event itself, so bindings update only if the service raises
                // ShowDialog and SubPropertyChanged forwards it.
                _slnService.ShowDialog = value;
            }
        }

        public bool ShowBigContent
        {
            get
            {
                return _slnService.ShowBigContent;
            }
            set
            {
                if (ShowBigContent == value)
                {
                    return;
                }
                _slnService.ShowBigContent = value;
            }
        }

        public string Notices
        {
            get
            {
                return ag;
            }
            set
            {
                if (!string.Equals(ag, value, System.StringComparison.Ordinal))
                {
                    ag = value;
                }
            }
        }

        public string VersionStr
        {
            get
            {
                // Built on every read from the Version entry of the region configuration, with the
                // literal passed as the second argument.
                return $"版本号:{RegionCofigLocator.Get("Version", "V1.0.0 ")}";
            }
        }

        void DecryptHandler(object sender)
        {
            _slnService.FullWindow("BidderDecryptView", true);
        }

        /// <summary>
        /// Every read of this property builds a new RelayCommand around the handler. OpenTmpCommand
        /// works the same way.
        /// </summary>
        public RelayCommand DecryptCommand => new RelayCommand(DecryptHandler);

        void OpenTmpHandler(object sender)
        {
            // UseShellExecute lets the shell open the working directory with its default handler
            // instead of running it as a program.
            Process.Start(new ProcessStartInfo(_slnService.CurrentSln.WorkDir) { UseShellExecute = true });
        }

        public RelayCommand OpenTmpCommand => new RelayCommand(OpenTmpHandler);
        private GEditorModel gModel;

        public bool FixAirspace
        {
            get { return _slnService.FixAirspace; }
            set
            {
                if (FixAirspace == value)
                {
                    return;
                }
                _slnService.FixAirspace = value;
            }
        }

        public bool BigContentFixAirspace
        {
            get { return _slnService.BigContentFixAirspace; }
            set
            {
                if (BigContentFixAirspace == value)
                {
                    return;
                }
                _slnService.BigContentFixAirspace = value;
            }
        }
    }
}
