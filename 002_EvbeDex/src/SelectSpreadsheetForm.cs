/*
 * Contract for a spreadsheet-selection form, exposing its workspace choice, filters, spreadsheet
 * and worksheet pickers, range input, login links and message areas through getters.
 */
using System.Windows.Forms;

namespace EvbeDex
{
	public interface SelectSpreadsheetForm
	{
        RadioButton getMyWorkspaceSpreadsheetButton();
        RadioButton getAllAvailableSpreadsheetButton();
        ComboBox getClassificationComboBox();
        TextBox getOrganisationInput();
        TextBox getUsernameInput();
        ComboBox getSpreadsheetComboBox();
        ComboBox getWorksheetComboBox();

        /// <summary>
        /// Feedback controls for validation errors and permission text.
        /// </summary>
        ErrorProvider getErrorMsgBlock();
        Label getPermissionMsgBlock();

        LinkLabel getLoginLink();
        LinkLabel getLogoutLink();
        Label getLoginStatusMsg();

        TextBox getEditGridRangeInput();
	}
}
