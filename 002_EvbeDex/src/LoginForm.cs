using System;
using System.Windows.Forms;
using EvbeDex.Interface;
using EvbeDex.RenleTec;

namespace EvbeDex
{
    /// <summary>
    /// The EditGrid login: the authentication dialog handing its credentials to the session. A
    /// login typed without "organisation/" belongs to the "user" organisation.
    /// </summary>
    public class LoginForm : AuthenticationForm
    {
        public LoginForm(EditGridMenu editgridMenu)
            : base("Login to EditGrid", "Please input your EditGrid login (or organisation/login) and password.")
        {
            this.OnOK = new OKHandler(login);
            // Hiding the modal dialog ends it on Windows; under mono it takes a DialogResult, or the
            // windows beneath stay disabled.
            this.VisibleChanged += delegate
            {
                if (!Visible && DialogResult == DialogResult.None)
                    DialogResult = DialogResult.Cancel;
            };
        }

        /// <summary>
        /// Returns false, keeping the form open for another try, when the login fails.
        /// </summary>
        private bool login(string username, string password, bool rememberPassword)
        {
            string organisation = "user";
            int slash = username.IndexOf('/');
            if (slash > 0)
            {
                organisation = username.Substring(0, slash);
                username = username.Substring(slash + 1);
            }

            string result = EditGridExcelAddin.Session.LoginUser(organisation, username, password, rememberPassword);
            if (result.Equals(EditGridSession.PASSWORD_INCORRECT))
            {
                MessageBox.Show("The login or password is incorrect, please try again.", "Login to EditGrid");
                return false;
            }
            if (result.Equals(EditGridSession.OPERATION_FAILED))
            {
                MessageBox.Show("Sorry there is problem logging you in, please try again later.", "Login to EditGrid");
                return false;
            }
            DialogResult = DialogResult.OK;
            return true;
        }
    }
}
