using BidderApi.Wanbao.Client;
using Core.Api;
using Core.Command;
using Core.Events;
using Core.Model;
using Core.Services;
using Core.Utils;
using Prism.Events;
using Prism.Ioc;

namespace BidderRegion.TalvoRia.ViewModels
{
    /// <summary>Login by SMS code, or by name, password and verify code; publishes the oauth:// URLs the module handles.</summary>
    public class LoginViewModel : NotifyModel
    {
        readonly IContainerProvider _containerProvider;
        readonly IEventAggregator _ea;
        string _phone, _smsCode, _name, _password, _verifyCode, _shownVerifyCode, _hint;

        private LoginViewModel(IContainerProvider containerProvider)
        {
            _containerProvider = containerProvider;
            _ea = containerProvider.Resolve<IEventAggregator>();
            // Subscribing in the constructor lets replies to this instance's own requests reach
            // it. OauthEventReceived removes the subscription again on LoginSucessed.
            _ea.GetEvent<OauthEvent>().Subscribe(OauthEventReceived);
            // The sender is ignored, so null is passed. The call is async, so the constructor
            // returns before the code arrives.
            RefreshVerifyCode(null);
        }

        public string Phone { get => _phone; set => Set(ref _phone, value); }
        public string SmsCode { get => _smsCode; set => Set(ref _smsCode, value); }
        public string Name { get => _name; set => Set(ref _name, value); }
        public string Password { get => _password; set => Set(ref _password, value); }
        public string VerifyCode { get => _verifyCode; set => Set(ref _verifyCode, value); }

        /// <summary>The verify code the platform issued, for the user to type.</summary>
        public string ShownVerifyCode { get => _shownVerifyCode; set => Set(ref _shownVerifyCode, value); }

        public string Hint { get => _hint; set => Set(ref _hint, value); }

        /// <summary>
        /// A new command is built on each get. The URL is formed when the command runs, so it
        /// carries the field values at that moment.
        /// </summary>
        public RelayCommand SendSmsCommand => new RelayCommand(_ => _ea.GetEvent<OauthEvent>().Publish($"oauth://SendSms?Phone={Phone}"));

        /// <summary>
        /// The SMS code travels in the VerifyCode parameter of the URL.
        /// </summary>
        public RelayCommand LoginBySmsCommand => new RelayCommand(_ => _ea.GetEvent<OauthEvent>().Publish($"oauth://LoginBySms?Phone={Phone}&VerifyCode={SmsCode}"));

        /// <summary>
        /// VerifyCode here is what the user typed, not ShownVerifyCode.
        /// </summary>
        public RelayCommand LoginByNameCommand => new RelayCommand(_ =>
            _ea.GetEvent<OauthEvent>().Publish($"oauth://LoginByName?Name={Name}&Password={Password}&VerifyCode={VerifyCode}"));

        public RelayCommand RefreshVerifyCodeCommand => new RelayCommand(RefreshVerifyCode);

        public RelayCommand CloseCommand => new RelayCommand(_ => _containerProvider.Resolve<SlnService>().CloseDialog());

        /// <summary>
        /// This is async void so it fits a RelayCommand action and the constructor call. Any
        /// failure is logged, and ShownVerifyCode keeps its previous value.
        /// </summary>
        async void RefreshVerifyCode(object sender)
        {
            try
            {
                // The cast is needed because GetVerifyCode exists only on the concrete client. A
                // resolve or cast failure throws and ends up in the catch below.
                var api = (WanbaoBidApiClient)_containerProvider.Resolve<BaseBidApi>("WanbaoBidApiClient");
                ShownVerifyCode = await api.GetVerifyCode();
            }
            catch (System.Exception ex)
            {
                Log.Error("获取验证码失败", ex);
            }
        }

        /// <summary>
        /// Receives every OauthEvent URL, including the requests this view model publishes itself.
        /// Only the two names checked here change anything.
        /// </summary>
        void OauthEventReceived(string obj)
        {
            if (UrlUtil.IsUrlMatching(obj, "oauth://", "SendSmsSucessed")) Hint = "验证码已发送";
            // After login this instance no longer reacts to any OauthEvent, including later
            // SendSmsSucessed replies.
            if (UrlUtil.IsUrlMatching(obj, "oauth://", "LoginSucessed")) _ea.GetEvent<OauthEvent>().Unsubscribe(OauthEventReceived);
        }
    }
}
