/*
 * Base for API objects that wrap one AtomEntry. Resource identity, value access and ToString all
 * read through that entry. Subclasses hold the entry in a protected field and may replace it,
 * after which every getter reflects the new entry.
 */
using System;
using RenleTec.API.Client.Atom;
using System.Web;

namespace RenleTec.API.Client
{
    public abstract class RenleTecEntity
    {
        protected AtomEntry atomEntry;

        public string ResourceType
        {
            get
            {
                return atomEntry.ResourceType;
            }
        }

        public string ResourcePath
        {
            get
            {
                return atomEntry.ResourcePath;
            }
        }

        /// <summary>
        /// The entry is kept by reference, so SetValue changes are shared with every other holder
        /// of the same AtomEntry.
        /// </summary>
        public RenleTecEntity(AtomEntry atomEntry)
        {
            this.atomEntry = atomEntry;
        }

        public void SetValue(string key, string value)
        {
            atomEntry.SetValue(key, value);
        }

        public string GetValue(string key)
        {
            return atomEntry.GetValue(key);
        }

        public bool GetBooleanValue(string key)
        {
            return atomEntry.GetBooleanValue(key);
        }

        public int GetIntValue(string key)
        {
            return atomEntry.GetIntValue(key);
        }

        public long GetLongValue(string key)
        {
            return atomEntry.GetLongValue(key);
        }

        public DateTime GetDateTimeValue(string key)
        {
            return atomEntry.GetDateTimeValue(key);
        }

        public override string ToString()
        {
            return atomEntry.ResourceType + "/" + atomEntry.ResourcePath;
        }
    }
}
