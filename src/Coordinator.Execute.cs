using UnityEngine;
using System.Collections;
using System;

public partial class Coordinator
{
    /// <summary>
    /// Runs a line spoken by the internal character. Each text line is one command in the form
    /// Upgrade's impulse commands use: "World[Method]=value" sends Method (with the value text,
    /// when given) to the current World; "Wait=seconds" holds the conversation.
    /// </summary>
    private IEnumerator Execute(string command, _ConversationInstance context)
    {
        foreach (string line in command.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
        {
            string cmd = line.Trim(), method = string.Empty, value = null;
            int eq = cmd.IndexOf('=');
            if (eq >= 0)
            {
                value = cmd.Substring(eq + 1).Trim();
                cmd = cmd.Substring(0, eq).Trim();
            }
            int br = cmd.IndexOf('[');
            if (br >= 0)
            {
                method = cmd.Substring(br + 1).TrimEnd(']');
                cmd = cmd.Substring(0, br);
            }

            Component target = null;
            switch (cmd)
            {
                case "Wait":
                    using (Waiter waiter = new Waiter(float.Parse(value)))
                        while (waiter.IsWaiting()) yield return Wait;
                    continue;
                case "World":
                    target = Game.WorldManager.World;
                    break;
            }
            if (target == null)
            {
                Debug.LogError("Unknown command: " + line);
                continue;
            }
            Debug.Log($"Sending message {method} to {target} with {value}");
            if (value == null)
                target.SendMessage(method);
            else
                target.SendMessage(method, value);
        }
    }
}
