/*
 * Runs one pass through the client against the base URL given as the first argument. It returns 2
 * when no URL is given and 0 after a full run. Nothing is caught, so an error from the service
 * ends the program with an exception, and the logout at the end happens only on success.
 */
using System;
using System.IO;
using RenleTec.API.Client;

namespace ApiClientExample
{
    /// <summary>
    /// Uses the API client as a caller would: logs in, lists the workspaces, creates a spreadsheet,
    /// writes and reads cells and exports it as .xls.
    /// Usage: ApiClientExample.exe &lt;service base URL&gt; [organisation/login] [password]
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: ApiClientExample.exe <service base URL> [organisation/login] [password]");
                return 2;
            }
            RenleTecService service = new RenleTecService("ApiClientExample", new Uri(args[0]));
            // A missing login or password falls back to the built-in defaults.
            service.Authenticate(args.Length > 1 ? args[1] : "acme/alice", args.Length > 2 ? args[2] : "alice-pw");
            User me = service.GetAuthenticatedUser();
            Console.WriteLine("Logged in as " + me.Organisation + "/" + me.Login);

            foreach (Workspace workspace in service.ListMyWorkspace())
            {
                Console.WriteLine("Workspace " + workspace.ResourcePath + ": "
                    + service.ListSpreadsheet(workspace.ResourcePath).Count + " spreadsheet(s)");
            }

            // The name carries a time stamp to the second, which keeps repeated runs apart; two
            // runs in the same second make the same name.
            string name = "Example " + DateTime.Now.ToString("yyyyMMdd-HHmmss");
            Spreadsheet spreadsheet = service.CreateSpreadsheet(me.ResourcePath, name, "Made by ApiClientExample");
            Console.WriteLine("Created " + spreadsheet.ResourcePath + " (id " + spreadsheet.SpreadsheetId + ")");

            // The cells are written to the first sheet the new spreadsheet reports.
            string sheet = spreadsheet.GetSheets()[0].SheetName;
            spreadsheet.SetCellValue(sheet, new CellPosition(1, 1), "20");
            spreadsheet.SetCellValue(sheet, new CellPosition(1, 2), "22");
            // The formula adds the two cells, so if the service evaluates it, its value prints as
            // 42 (20 + 22) with the formula as its input.
            spreadsheet.SetCellValue(sheet, new CellPosition(1, 3), "=A1+B1");
            foreach (Cell cell in spreadsheet.GetCellValueInRange(sheet, new CellRange(1, 1, 1, 3)))
            {
                Console.WriteLine("R" + cell.Row + "C" + cell.Col + ": " + cell.Input + " = " + cell.Value);
            }

            string file = Path.Combine(Path.GetTempPath(), name + ".xls");
            // Both streams are disposed even if copying fails, and the file's size is read only
            // after the output stream has been closed.
            using (Stream export = spreadsheet.Export("application/vnd.ms-excel"))
            using (FileStream output = File.Create(file))
            {
                export.CopyTo(output);
            }
            Console.WriteLine("Exported to " + file + " (" + new FileInfo(file).Length + " bytes)");
            service.Unauthenticate();
            return 0;
        }
    }
}
