/*
 * Email sign-in control. On success it keeps the access token, user id and profile in public
 * fields that other controls read, hides itself and raises LoginSuccess. RefreshUserInfo reloads
 * the profile with the stored token.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Linq;

namespace VallaLin
{
    /// <summary>
    /// Profile filled by Json.NET ToObject, which maps JSON keys onto these fields by name and
    /// drops keys that have no field.
    /// </summary>
    public class UserInfo
    {
        public string id;
        public string username;
        public string nickname;
        public string remark;
        public string email;
        public string mobile;
        public string gender;
        public string avatar;
        public int status;
        public int credit;
        public int freeze_credit;
        public int reward;
        public int freeze_reward;
        public string my_invite_code;
        public string use_invite_code;
        public string verified_note;
        public bool use_invite_code_status;
    }

    public class LoginSuccessEventArgs : EventArgs
    {
        public LoginSuccessEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }

    public delegate void LoginSuccessEventHandler(object sender, LoginSuccessEventArgs args);

    /// <summary>
    /// Interaction logic for LoginScreen.xaml
    /// </summary>
    public partial class LoginScreen : UserControl
    {

        public string userAccessToken;
        public string userId;
        public UserInfo userInfo;
        public LoginScreen()
        {
            InitializeComponent();
        }

        public event LoginSuccessEventHandler LoginSuccess;

        protected virtual void OnRaiseLoginSuccessEvent(LoginSuccessEventArgs args)
        {
            if (LoginSuccess != null)
            {
                // The time suffix is added only when there are subscribers, and it changes the
                // passed args in place.
                args.Message += string.Format(" at {0}", DateTime.Now);
                LoginSuccess(this, args);
            }
        }

        private void buttonSignUp_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Common.sign_up_url);
        }

        private void buttonGotoUserAgreement_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(Common.user_agreement_url);
        }

        private void buttonLogin_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, and both null and false block sign-in.
            if (this.checkboxAgreement.IsChecked == null || this.checkboxAgreement.IsChecked == false)
            {
                System.Windows.MessageBox.Show("Please read and agree our Terms of service.");
                this.checkboxAgreement.Focus();
                return;
            }
            JObject response = RequestUtils.EmailLogin(this.textboxEmail.Text, this.textboxPassword.Password);
            // Success needs a non-null access_token. A server error_message is shown as it is, and
            // any other outcome, including a null response, gets the generic message.
            if (response != null && response.ContainsKey("access_token") && response["access_token"]!=null)
            {
                this.userAccessToken = response.Value<string>("access_token");
                this.userId = response.Value<string>("user_id");
                this.userInfo = response.Value<JObject>("user_info").ToObject<UserInfo>();
                // The control is hidden before the event, so subscribers already see it gone.
                this.Visibility = Visibility.Hidden;
                OnRaiseLoginSuccessEvent(new LoginSuccessEventArgs("login success"));
            }
            else if (response != null && response.ContainsKey("error_message"))
            {
                System.Windows.MessageBox.Show((string)response["error_message"]);
            }
            else
            {
                System.Windows.MessageBox.Show("Sign in failed, please check if your email and password are correct.");
            }
        }

        /// <summary>
        /// Returns false and keeps the previous userInfo when the request gives no response.
        /// </summary>
        public bool RefreshUserInfo()
        {
            JObject response = RequestUtils.GetUserProfile(userAccessToken);
            if (response != null)
            {
                this.userInfo = response.ToObject<UserInfo>();
                return true;
            }
            return false;
        }
    }
}
