/*
 * Holds a named command with its parameters and an optional handler for its JSON reply.
 * ComposeCommand writes the command as one self-closing tag, with attributes in Hashtable order.
 * For example, load with a=1 becomes <load a="1" followed by the fixed gridSessionId attribute and
 * />. HandleResponse passes a reply to Handler and does nothing when no handler is set.
 */
namespace EvbeDex.RenleTec {
    using Newtonsoft.Json;
    using System.Collections;

    public class Command {
        public JsonHandler Handler;
        /// <summary>
        /// The request the command was first added to, which is told when it is answered or fails.
        /// </summary>
        internal Request Owner;
        public string CommandName;
        public Hashtable Parameters = new Hashtable();

        public Command(string commandName, Hashtable parameters) {
            this.CommandName = commandName;
            // The given table replaces the default empty one and must be non-null for
            // ComposeCommand to run.
            this.Parameters = parameters;
        }

        public string ComposeCommand() {
            string command = "<" + this.CommandName + " ";
            foreach (DictionaryEntry entry in this.Parameters) {
                command = command + entry.Key + "=\"" + entry.Value + "\" ";
            }
            command = command + " gridSessionId=\"1173425025085\"/>";
            return command;
        }

        public void HandleResponse(JavaScriptObject jsonResponse) {
            if (this.Handler != null) {
                this.Handler(jsonResponse);
            }
        }

        public delegate void JsonHandler(JavaScriptObject jsonResponse);
    }
}
