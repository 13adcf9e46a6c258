/*
 * Borderless, semi-transparent form shown modally while mapping regions initialise.
 */
using System.Windows.Forms;

namespace EvbeDex
{
    public partial class InitializeMappingsDialog : Form
    {
        public InitializeMappingsDialog()
        {
            InitializeComponent();
        }
    }
}
