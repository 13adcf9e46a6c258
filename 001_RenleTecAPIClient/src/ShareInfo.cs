/*
 * Describes one workspace's read and write share of a spreadsheet. It is built either locally from
 * a workspace and two flags, stored as "1" or "0", or from a server entry, where the workspace
 * comes from the entry's organisation and workspace values.
 */
using RenleTec.API.Client.Atom;

namespace RenleTec.API.Client
{
    public class ShareInfo : RenleTecEntity
    {
        private Workspace workspace;

        /// <summary>
        /// The locally built entry has no Atom id, so ResourceType and ResourcePath stay null.
        /// </summary>
        public ShareInfo(Workspace workspace, bool readable, bool writable) : base(new AtomEntry())
        {
            this.workspace = workspace;
            atomEntry.SetValue("readable", readable ? "1" : "0");
            atomEntry.SetValue("writable", writable ? "1" : "0");
        }

        public ShareInfo(AtomEntry shareInfoEntry) : base(shareInfoEntry)
        {
            // Missing organisation or workspace values arrive as empty strings rather than null.
            this.workspace = new Workspace(shareInfoEntry.GetValue("organisation"), shareInfoEntry.GetValue("workspace"));
        }

        public Workspace Workspace
        {
            get
            {
                return workspace;
            }
        }

        public bool Readable
        {
            get
            {
                return GetBooleanValue("readable");
            }
        }

        public bool Writable
        {
            get
            {
                return GetBooleanValue("writable");
            }
        }

        public override string ToString()
        {
            return workspace.ToString();
        }
    }
}
