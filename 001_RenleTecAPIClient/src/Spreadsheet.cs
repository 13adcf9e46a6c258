/*
 * Wraps one spreadsheet's Atom entry and turns its methods into API calls against the owning
 * service. Getters read flattened values such as "owner.organisation" from the entry. Entity calls
 * build paths from "sheets/", "cells/" or "shares/", the spreadsheet's ResourcePath and
 * URL-encoded sheet names, then go through the service's Query, Create, Update and Delete. Actions
 * that need a query string and body build a RenleTecHttpRequest directly and turn any status other
 * than 200 into a RenleTecServiceException carrying the body text. Public access is four flags,
 * mapped to and from six enum values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RenleTec.API.Client.Atom;
using System.Web;
using System.Net;

namespace RenleTec.API.Client
{
    /// <summary>
    /// Each comment lists the four flags in the order readable, writable, protected-read,
    /// protected-write, matching what SetPublicAccessRightInAtomEntry writes for that value.
    /// </summary>
    public enum PublicAccessRight
    {
        Private,                    // 0000
        PublicReadOnly,             // 1000
        PublicReadWrite,            // 1100
        PublicReadProtectedWrite,   // 1101
        ProtectedReadOnly,          // 1010
        ProtectedReadWrite          // 1111
    }

    public class Spreadsheet : RenleTecEntity
    {
        /// <summary>
        /// Every call below sends its requests through this service, which also supplies the base
        /// URI, app id and token for the direct actions.
        /// </summary>
        private RenleTecService service;

        internal Spreadsheet(RenleTecService service, AtomEntry spreadsheetEntry) : base(spreadsheetEntry)
        {
            this.service = service;
        }

        #region Getter Properties
        public string SpreadsheetName
        {
            get
            {
                return GetValue("spreadsheet-name");
            }
        }

        public long SpreadsheetId
        {
            get
            {
                // long.Parse throws FormatException when the entry lacks the value, because
                // GetValue returns "" for a missing key.
                return long.Parse(GetValue("spreadsheet-id"));
            }
        }

        public long SpreadsheetRevisionId
        {
            get
            {
                return long.Parse(GetValue("spreadsheet-revision-id"));
            }
        }

        public string OwnerOrganisation
        {
            get
            {
                return GetValue("owner.organisation");
            }
        }

        public string OwnerWorkspace
        {
            get
            {
                return GetValue("owner.workspace");
            }
        }

        public bool PublicReadable
        {
            get
            {
                return GetBooleanValue("public-access.readable");
            }
        }

        public bool PublicWritable
        {
            get
            {
                return GetBooleanValue("public-access.writable");
            }
        }

        public bool ProtectedRead
        {
            get
            {
                return GetBooleanValue("public-access.protected-read");
            }
        }

        public bool ProtectedWrite
        {
            get
            {
                return GetBooleanValue("public-access.protected-write");
            }
        }

        public PublicAccessRight PublicAccessRight
        {
            get
            {
                // The checks run from the most specific combination down, so their order matters.
                // Flags true,true,false,true fail both protected-read tests and stop at
                // PublicReadProtectedWrite. All four true stop at the first test. A combination
                // matching none, such as writable without readable, reports Private.
                if (ProtectedRead && ProtectedWrite)
                {
                    return PublicAccessRight.ProtectedReadWrite;
                }
                else if (ProtectedRead && ! PublicWritable)
                {
                    return PublicAccessRight.ProtectedReadOnly;
                }
                else if (PublicReadable && ProtectedWrite)
                {
                    return PublicAccessRight.PublicReadProtectedWrite;
                }
                else if (PublicReadable && ! PublicWritable)
                {
                    return PublicAccessRight.PublicReadOnly;
                }
                else if (PublicReadable && PublicWritable)
                {
                    return PublicAccessRight.PublicReadWrite;
                }
                else
                {
                    return PublicAccessRight.Private;
                }
            }
        }

        public bool UserReadable
        {
            get
            {
                return GetBooleanValue("user-access.readable");
            }
        }

        public bool UserWritable
        {
            get
            {
                return GetBooleanValue("user-access.writable");
            }
        }

        public string License
        {
            get
            {
                return GetValue("license");
            }
        }

        public string Note
        {
            get
            {
                return GetValue("note");
            }
        }

        public string Timezone
        {
            get
            {
                return GetValue("timezone");
            }
        }

        public DateTime LastModifiedTime
        {
            get
            {
                // Needs the strict trailing-Z text form that AtomEntry.GetDateTimeValue accepts; a
                // missing value throws FormatException.
                return GetDateTimeValue("last-modified.time");
            }
        }
        #endregion Getter Properties

        #region Setter & Actions
        public void SetPublicAccessRight(PublicAccessRight right)
        {
            // The flags are written into this object's own entry first, and then the entry
            // returned by Update replaces it, so later getters show the returned values.
            SetPublicAccessRightInAtomEntry(atomEntry, right);
            atomEntry = service.Update("spreadsheets/" + ResourcePath, atomEntry);
        }

        public List<Sheet> GetSheets()
        {
            // Each entry of the returned feed becomes a Sheet, in feed order.
            AtomFeed feed = service.Query("sheets/" + ResourcePath);
            List<Sheet> sheets = new List<Sheet>();
            foreach (AtomEntry entry in feed.Entries)
            {
                sheets.Add(new Sheet(entry));
            }
            return sheets;
        }

        public void CreateSheet(string sheetName, int sheetPosition)
        {
            AtomEntry entry = new AtomEntry();
            entry.SetValue("sheet-name", sheetName);
            // The position is sent as decimal text under "sheet-number" with no range check here.
            entry.SetValue("sheet-number", sheetPosition.ToString());
            service.Create("sheets/" + ResourcePath, entry);
        }

        public void DeleteSheet(string sheetName)
        {
            // UrlPathEncode turns spaces in the sheet name into %20 so the name fits in one path
            // segment.
            service.Delete("sheets/" + ResourcePath + "/" + HttpUtility.UrlPathEncode(sheetName));
        }

        public void RenameSheet(string oldName, string newName)
        {
            // The sheet is fetched and then updated at its old-name path, because that name still
            // identifies it until the update is applied. The rest of the fetched entry is sent
            // back unchanged.
            AtomEntry entry = service.QueryEntry("sheets/" + ResourcePath + "/" + HttpUtility.UrlPathEncode(oldName));
            entry.SetValue("sheet-name", newName);
            service.Update("sheets/" + ResourcePath + "/" + HttpUtility.UrlPathEncode(oldName), entry);
        }

        public void SetCellValue(string sheetName, CellPosition cellPosition, string inputValue)
        {
            // A fresh entry holding only "input" is sent. This local variable shadows the field,
            // so the spreadsheet's own entry is left untouched.
            AtomEntry atomEntry = new AtomEntry();
            atomEntry.SetValue("input", inputValue);
            // The position's R/C text ends the path: a sheet "Q 1" and position AB3 give
            // ".../Q%201/R3C28".
            service.Update("cells/" + ResourcePath + "/" + HttpUtility.UrlPathEncode(sheetName) + "/" + cellPosition, atomEntry);
        }

        public Cell GetCellValue(string sheetName, CellPosition cellPosition)
        {
            AtomEntry cellEntry = service.QueryEntry("cells/" + ResourcePath + "/" + HttpUtility.UrlPathEncode(sheetName) + "/" + cellPosition.ToString());
            return new Cell(cellEntry);
        }

        public List<Cell> GetCellValueInRange(string sheetName, CellRange range)
        {
            QueryOption queryOption = new QueryOption();
            // The range travels as a query option rather than in the path, and each returned entry
            // becomes one Cell in feed order.
            queryOption.Range = range;
            AtomFeed cellRangeFeed = service.Query("cells/" + ResourcePath + "/" + HttpUtility.UrlPathEncode(sheetName), queryOption);
            List<Cell> cells = new List<Cell>();
            foreach (AtomEntry entry in cellRangeFeed.Entries)
            {
                cells.Add(new Cell(entry));
            }
            return cells;
        }

        public List<ShareInfo> GetSharedWorkspaces()
        {
            AtomFeed feed = service.Query("shares/" + this.ResourcePath);
            List<ShareInfo> shares = new List<ShareInfo>();
            foreach (AtomEntry entry in feed.Entries)
            {
                shares.Add(new ShareInfo(entry));
            }
            return shares;
        }

        public ShareInfo GetShareInfo(Workspace workspace)
        {
            // The workspace's own ResourcePath is appended to address one share of this
            // spreadsheet.
            AtomEntry shareInfo = service.QueryEntry("shares/" + this.ResourcePath + "/" + workspace.ResourcePath);
            return new ShareInfo(shareInfo);
        }

        public void AddSharedWorkspace(Workspace workspace, bool shareWritable)
        {
            AtomEntry entry = new AtomEntry();
            entry.SetValue("organisation", workspace.Organisation);
            entry.SetValue("workspace", workspace.WorkspaceName);
            // A new share always grants read; only write depends on the argument.
            entry.SetValue("readable", "1");
            entry.SetValue("writable", shareWritable ? "1" : "0");
            service.Create("shares/" + this.ResourcePath, entry);
        }

        public void SetSharedWorkspaceReadOnly(Workspace workspace)
        {
            // Sends the full share entry, with readable fixed at 1, to the workspace's share path
            // through Update; only writable differs from SetSharedWorkspaceReadWrite.
            AtomEntry entry = new AtomEntry();
            entry.SetValue("organisation", workspace.Organisation);
            entry.SetValue("workspace", workspace.WorkspaceName);
            entry.SetValue("readable", "1");
            entry.SetValue("writable", "0");
            service.Update("shares/" + this.ResourcePath + "/" + workspace.ResourcePath, entry);
        }

        public void SetSharedWorkspaceReadWrite(Workspace workspace)
        {
            AtomEntry entry = new AtomEntry();
            entry.SetValue("organisation", workspace.Organisation);
            entry.SetValue("workspace", workspace.WorkspaceName);
            entry.SetValue("readable", "1");
            entry.SetValue("writable", "1");
            service.Update("shares/" + this.ResourcePath + "/" + workspace.ResourcePath, entry);
        }

        public void DeleteSharedWorkspace(Workspace workspace)
        {
            service.Delete("shares/" + this.ResourcePath + "/" + workspace.ResourcePath);
        }

        public void SetColumnWidth(string sheetName, int col, int size)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            // The sheet name goes into a parameter value here, not into a path, so it is not
            // path-encoded.
            paramDict["sheet"] = ResourcePath + "/" + sheetName;
            paramDict["col"] = col.ToString();
            paramDict["size"] = size.ToString();
            RenleTecHttpResponse res = service.CallAction("spreadsheets/set-column-width", paramDict);
            // The body is not needed, so the response is closed at once to free the connection.
            res.Close();
        }

        public void SetRowHeight(string sheetName, int row, int size)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            paramDict["sheet"] = ResourcePath + "/" + sheetName;
            paramDict["row"] = row.ToString();
            paramDict["size"] = size.ToString();
            RenleTecHttpResponse res = service.CallAction("spreadsheets/set-row-height", paramDict);
            res.Close();
        }

        public Stream Export(string contentType)
        {
            Dictionary<string, string> paramDict = new Dictionary<string, string>();
            // ResourcePath is URL-decoded before it is used as a parameter value.
            paramDict["spreadsheet"] = HttpUtility.UrlDecode(this.ResourcePath);
            paramDict["content-type"] = contentType;
            RenleTecHttpResponse res = service.CallAction("spreadsheets/export", paramDict);
            // The response is left open and its stream is handed to the caller, who must close
            // that stream to release the connection.
            return res.ResponseStream;
        }

        public void UpdateRegion(string sheetName, CellRef cellRef, string[][] inputValues)
        {
            // Each inner array is one row of input values, turned into CSV text that becomes the
            // UTF-8 request body.
            string csv = CSVUtil.AsCSV(inputValues);

            // The relative path is resolved against service.BaseUri, so BaseUri needs a trailing
            // slash to keep its last path segment.
            UriBuilder uriBuilder = new UriBuilder(new Uri(service.BaseUri, "rest/1/action/spreadsheets/update-region-csv"));
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // cellRef renders in R/C form: one cell as "R2C1", a range as "R1C1:R3C28".
            dict["region"] = this.ResourcePath + "/" + sheetName + "/" + cellRef;
            QueryOption query = new QueryOption(dict);
            uriBuilder.Query = query.ToString();
            RenleTecHttpRequest req = new RenleTecHttpRequest("POST", uriBuilder.Uri, service.AppId);
            req.ApiToken = service.ApiToken;
            req.ContentType = "text/x-comma-separated-values";
            req.SetRequestBody(csv);
            // Errors the API reports come back as responses rather than exceptions, so the status
            // check below is what surfaces them.
            RenleTecHttpResponse res = req.GetResponse();
            // ResponseText closes the response on the error path.
            if (res.StatusCode != HttpStatusCode.OK)
            {
                throw new RenleTecServiceException(res.ResponseText);
            }
            res.Close();
        }

        public void MarkRevision(string revisionNote)
        {
            UriBuilder uriBuilder = new UriBuilder(new Uri(service.BaseUri, "rest/1/action/spreadsheets/mark-revision"));
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict["spreadsheet"] = this.ResourcePath;
            dict["note"] = revisionNote;
            QueryOption query = new QueryOption(dict);
            uriBuilder.Query = query.ToString();
            RenleTecHttpRequest req = new RenleTecHttpRequest("POST", uriBuilder.Uri, service.AppId);
            req.ApiToken = service.ApiToken;
            // An empty body still makes GetResponse open and close a request stream for this POST.
            req.SetRequestBody("");
            RenleTecHttpResponse res = req.GetResponse();
            if (res.StatusCode != HttpStatusCode.OK)
            {
                throw new RenleTecServiceException(res.ResponseText);
            }
            res.Close();
        }

        public void ReplaceSheetWithFile(string sheetName, Stream stream, string contentType, int srcSheetNum)
        {
            UriBuilder uriBuilder = new UriBuilder(new Uri(service.BaseUri, "rest/1/action/spreadsheets/replace-sheet-with-file"));
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict["sheet"] = this.ResourcePath + "/" + sheetName;
            dict["content-type"] = contentType;
            // srcSheetNum is sent as decimal text under "sheet-num".
            dict["sheet-num"] = srcSheetNum.ToString();
            QueryOption query = new QueryOption(dict);
            uriBuilder.Query = query.ToString();
            RenleTecHttpRequest req = new RenleTecHttpRequest("POST", uriBuilder.Uri, service.AppId);
            req.ApiToken = service.ApiToken;
            // The stream is copied from its current position to its end and is left open for the
            // caller to dispose.
            req.SetRequestBody(stream);
            RenleTecHttpResponse res = req.GetResponse();
            if (res.StatusCode != HttpStatusCode.OK)
            {
                throw new RenleTecServiceException(res.ResponseText);
            }
            res.Close();
        }

        public void ReplaceSpreadsheetWithFile(Stream stream, string contentType)
        {
            UriBuilder uriBuilder = new UriBuilder(new Uri(service.BaseUri, "rest/1/action/spreadsheets/replace-spreadsheet-with-file"));
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict["spreadsheet"] = this.ResourcePath;
            dict["content-type"] = contentType;
            QueryOption query = new QueryOption(dict);
            uriBuilder.Query = query.ToString();
            RenleTecHttpRequest req = new RenleTecHttpRequest("POST", uriBuilder.Uri, service.AppId);
            req.ApiToken = service.ApiToken;
            // This is the same request shape as ReplaceSheetWithFile, addressed to the whole
            // spreadsheet instead of one sheet.
            req.SetRequestBody(stream);
            RenleTecHttpResponse res = req.GetResponse();
            if (res.StatusCode != HttpStatusCode.OK)
            {
                throw new RenleTecServiceException(res.ResponseText);
            }
            res.Close();
        }
        #endregion Setter & Actions

        internal static void SetPublicAccessRightInAtomEntry(AtomEntry entry, PublicAccessRight rights)
        {
            // Every case writes all four flags, so no flag from an earlier right survives. A value
            // outside the six members matches no case and leaves the entry unchanged.
            switch (rights)
            {
                case PublicAccessRight.Private:
                    entry.SetValue("public-access.readable", "0");
                    entry.SetValue("public-access.writable", "0");
                    entry.SetValue("public-access.protected-read", "0");
                    entry.SetValue("public-access.protected-write", "0");
                    break;
                case PublicAccessRight.PublicReadOnly:
                    entry.SetValue("public-access.readable", "1");
                    entry.SetValue("public-access.writable", "0");
                    entry.SetValue("public-access.protected-read", "0");
                    entry.SetValue("public-access.protected-write", "0");
                    break;
                case PublicAccessRight.PublicReadWrite:
                    entry.SetValue("public-access.readable", "1");
                    entry.SetValue("public-access.writable", "1");
                    entry.SetValue("public-access.protected-read", "0");
                    entry.SetValue("public-access.protected-write", "0");
                    break;
                case PublicAccessRight.PublicReadProtectedWrite:
                    entry.SetValue("public-access.readable", "1");
                    // Unlike PublicReadOnly, readable and writable are both 1 here, with
                    // protected-write added: the pattern 1101.
                    entry.SetValue("public-access.writable", "1");
                    entry.SetValue("public-access.protected-read", "0");
                    entry.SetValue("public-access.protected-write", "1");
                    break;
                case PublicAccessRight.ProtectedReadOnly:
                    entry.SetValue("public-access.readable", "1");
                    entry.SetValue("public-access.writable", "0");
                    entry.SetValue("public-access.protected-read", "1");
                    entry.SetValue("public-access.protected-write", "0");
                    break;
                case PublicAccessRight.ProtectedReadWrite:
                    entry.SetValue("public-access.readable", "1");
                    entry.SetValue("public-access.writable", "1");
                    entry.SetValue("public-access.protected-read", "1");
                    entry.SetValue("public-access.protected-write", "1");
                    break;
            }
        }
    }
}
