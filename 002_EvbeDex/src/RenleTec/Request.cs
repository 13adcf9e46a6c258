using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using log4net;

namespace EvbeDex.RenleTec
{
    /// <summary>
    /// Commands sent to the grid server in one post. Each command remembers the request it was
    /// first added to, so when GridRequestQueue merges queued requests into one, every original
    /// request still gets its onCommandsCompleted once its own commands are answered, and its
    /// onFailure when the merged request fails.
    /// </summary>
    public class Request
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(Request));

        public delegate void onFailureHandler(string errorMsg);
        public delegate void onCommandsCompletedHandler();

        public onFailureHandler onFailure;
        public onCommandsCompletedHandler onCommandsCompleted;

        private List<Command> commands = new List<Command>();

        public Request()
        {
        }

        public Request(Command command)
        {
            addCommand(command);
        }

        public void addCommand(Command command)
        {
            if (command.Owner == null)
                command.Owner = this;
            commands.Add(command);
        }

        public void addCommands(List<Command> commandList)
        {
            foreach (Command command in commandList)
                addCommand(command);
        }

        public List<Command> GetAllCommands()
        {
            return commands;
        }

        /// <summary>
        /// The commands' elements one after another, in the order they were added.
        /// </summary>
        public string ComposeRequest()
        {
            StringBuilder content = new StringBuilder();
            foreach (Command command in commands)
                content.Append(command.ComposeCommand());
            return content.ToString();
        }

        /// <summary>
        /// Gives the i-th response to the i-th command. A request's onCommandsCompleted runs right
        /// after its last command is handled. A handler that throws is logged, and the rest are
        /// still handled.
        /// </summary>
        public void HandleResponse(JavaScriptArray responses)
        {
            for (int i = 0; i < commands.Count && i < responses.Count; i++)
            {
                try
                {
                    commands[i].HandleResponse((JavaScriptObject)responses[i]);
                }
                catch (Exception e)
                {
                    logger.Error("Handling response of " + commands[i].CommandName + " failed :: " + e.Message);
                    logger.Error(e.StackTrace);
                }

                Request owner = commands[i].Owner;
                if (owner.onCommandsCompleted != null && commands.FindIndex(i + 1, c => c.Owner == owner) < 0)
                    owner.onCommandsCompleted();
            }
        }

        /// <summary>
        /// Tells each request whose commands are in this one, or this one when it has none.
        /// </summary>
        public void HandleFailure(string message)
        {
            List<Request> owners = new List<Request>();
            foreach (Command command in commands)
            {
                if (!owners.Contains(command.Owner))
                    owners.Add(command.Owner);
            }
            if (owners.Count == 0)
                owners.Add(this);

            foreach (Request owner in owners)
            {
                if (owner.onFailure != null)
                    owner.onFailure(message);
            }
        }
    }
}
