/*
 * Turns an upgrade's text commands into game effects, one command per line. SplitCommand breaks a
 * line such as Hoe[Stock]+=2 into a name, an optional bracketed item, an operator and a value. The
 * ApplyModifier overloads then carry out that operator on a float or an int. Activate runs
 * ImpulseCommands once: resource lines become a delta that is delivered to the game or handed to
 * an intercept, and World or Game lines become Unity messages. Apply runs Commands over a
 * StateData copy and returns it, so calls can be chained, each taking the previous result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Serialization;
using Debug = UnityEngine.Debug;
using Object = System.Object;

/// <summary>
/// Name, Description and Icon are not read here; behaviour comes only from the two multiline
/// command texts, which are parsed again on every call.
/// </summary>
public class Upgrade : MonoBehaviour {

    public string Name;
    public string Description;
    public Sprite Icon;

    [Multiline]
    public string ImpulseCommands;
    [Multiline]
    public string Commands;

    private static Dictionary<string,int> methodCache;

    [Serializable]
    public struct StateData {
        //Commands:
        //TapFactor
        //IdleGrowFactor
        //MelonIncomeFactor
        //HarvestBotFactor
        //CultivateFactor
        //TerraformSpeedFactor
        //FruitDoubleYieldChance
        //IdleCollectDuration
        //ChainHarvest
        //ChainGrow
        //Seeder [ Stock | Crit | DurationFactor ]
        //Hoe
        //Pick
        //Torch [ Stock | Crit | DurationFactor ]
        //Ability [ id ]
        //PCPerDay
        //HarvestBotLevel
        
        public float TapFactor;
        public float IdleGrowFactor;
        public float MelonIncomeFactor;
        public float HarvestBotFactor;
        public float CultivateFactor;
        public float TerraformSpeedFactor;
        public float FruitDoubleYieldChance;
        /// <summary>
        /// Set by the PCPerDay command.
        /// </summary>
        public int PlanetCoresPerDay;
        public float IdleCollectDuration;
        public int ChainHarvest;
        public int ChainGrow;
        /// <summary>
        /// Set by the HarvestBotLevel command.
        /// </summary>
        public int HarvestBotCount;
        public ToolStats Seeder;
        public ToolStats Hoe;
        public ToolStats Pick;
        public ToolStats Torch;
        /// <summary>
        /// Bit n set means ability n is on; see the Ability case in Apply.
        /// </summary>
        public uint AbilityMask;

        /// <summary>
        /// Ids 0, 1 and 2 map to Hoe, Pick and Torch; Seeder has no id here, and any other id
        /// throws.
        /// </summary>
        public ToolStats GetTool(int id){
            switch (id){
                case 0:
                    return Hoe;
                case 1:
                    return Pick;
                case 2:
                    return Torch;
                default:
                    throw new NotImplementedException();
            }
        }

        [Serializable]
        public struct ToolStats{
            public int Stock;
            public float CriticalChance;
            public float DurationFactor;
            /// <summary>
            /// A tool with no stock, no critical chance and an unchanged duration.
            /// </summary>
            public static readonly ToolStats Identity = new ToolStats(){DurationFactor = 1f};
        }



        public int GetToolStock(int id){
            return GetTool(id).Stock;
        }

        public float GetToolCritical(int id){
            return GetTool(id).CriticalChance;
        }

        public float GetToolDurationFactor(int id){
            // The tool's own factor is scaled by the global CultivateFactor, e.g. 0.8 * 1.5 gives
            // 1.2.
            return GetTool(id).DurationFactor * CultivateFactor;
        }

        public string GetToolName(int id){
            switch (id){
                case 0:
                    return "Hoe";
                case 1:
                    return "Pick";
                case 2:
                    return "Blow Torch";
                default:
                    // Unlike GetTool, an unknown id gives null here rather than an exception.
                    return null;
            }
        }

        /// <summary>
        /// Neutral starting state: multiplying factors are 1 and additive values 0, so upgrades
        /// change it only through their own commands; one harvest bot and one seeder are in stock
        /// from the start.
        /// </summary>
        public static readonly StateData Identity = new StateData(){TapFactor = 1f, IdleGrowFactor = 1f, MelonIncomeFactor = 1f, HarvestBotFactor = 1f, 
            CultivateFactor = 1f,  TerraformSpeedFactor = 1f, FruitDoubleYieldChance = 0, IdleCollectDuration = 0,  ChainHarvest = 0,
            ChainGrow = 0,  HarvestBotCount = 1, AbilityMask = 0,  Seeder = new ToolStats(){DurationFactor = 1f, Stock = 1}, 
            Hoe = ToolStats.Identity, Pick = ToolStats.Identity, Torch = ToolStats.Identity};
    }

    /// <summary>
    /// Traced for "Seeder[Stock]+=2": opIndex stops at '+', so the op is "+=" and the value is "2";
    /// the head "Seeder[Stock]" then gives cmd "Seeder", cmdItm "Stock" and an empty cmdProp.
    /// Because the first op character ends the name, a name can't contain + - * / = or &gt;.
    /// </summary>
    private static void SplitCommand(string command, out string cmd, out string cmdItm, out string cmdProp, out string op, out string value ) {
        int opIndex = 0;
        // The op is the first run of consecutive op characters, up to and including its '='.
        // Everything after it, including a minus sign or later op characters, becomes the value.
        while (opIndex < command.Length && !IsOp(command[opIndex])) {
            ++opIndex;
        }

        int valueIndex = opIndex;
        while (valueIndex < command.Length && IsOp(command[valueIndex])) {
            if (command[valueIndex++] == '=') break;
        }

        cmd = command.Substring(0,opIndex);
        op = command.Substring(opIndex,valueIndex - opIndex);
        value = command.Substring(valueIndex);
        // The '.' part is cut off first, so in "Name[Item].Prop" the property is removed before
        // the bracket is split.
        Split('.', ref cmd, out cmdProp);
        Split('[', ref cmd,out cmdItm);
        // Only a trailing ']' is stripped; an item written without it is kept as it stands.
        if (cmdItm.EndsWith("]")) {
            cmdItm = cmdItm.Substring(0, cmdItm.Length-1);
        }
    }

    /// <summary>
    /// Splits at the first d only: left keeps the text before it and right gets the rest. If d is
    /// absent, left is unchanged and right is empty.
    /// </summary>
    private static void Split(char d,ref string left, out string right) {
        int pos = left.IndexOf(d);
        right = string.Empty;
        if (pos >= 0) {
            right = left.Substring(pos + 1);
            left = left.Substring(0, pos);
        }
    }

    private void NotifyError(string command) {
        Debug.LogError("Not implemented " + command);
    }

    /// <summary>
    /// The multiplier scales the operand only for the four arithmetic ops; "=" and "&gt;=" ignore
    /// it. With TapFactor 1, "+=0.5" and multiplier 2 gives 1 + 0.5 * 2 = 2, and "*=1.5" gives 1 *
    /// 3 = 3.
    /// </summary>
    private static void ApplyModifier(ref float variable, string op, string value, float multiplier=1f) {
        switch (op) {
            case "=":
                variable = float.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                break;
            case "+=":
                variable += float.Parse(value, System.Globalization.CultureInfo.InvariantCulture) * multiplier;
                break;
            case "-=":
                variable -= float.Parse(value, System.Globalization.CultureInfo.InvariantCulture) * multiplier;
                break;
            case "*=":
                variable *= float.Parse(value, System.Globalization.CultureInfo.InvariantCulture) * multiplier;
                break;
            case "/=":
                variable /= float.Parse(value, System.Globalization.CultureInfo.InvariantCulture) * multiplier;
                break;
            case ">=":
                // Raises the variable to at least the value and never lowers it: 2 with ">=3"
                // becomes 3, while 4 stays 4.
                variable = Mathf.Max(variable,float.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
                break;
            default:
                throw new NotImplementedException();
        }
    }

    private static void ApplyModifier(ref int variable, string op, string value, float multiplier = 1f) {
        // Parsed with the current culture, unlike the float overload; a non-integer value such as
        // "1.5" throws FormatException before any op is checked.
        int ivalue = int.Parse(value);
        switch (op) {
            case "=":
                variable = ivalue;
                break;
            case "+=":
                variable += Mul(ivalue,multiplier);
                break;
            case "-=":
                variable -= Mul(ivalue, multiplier);
                break;
            case "*=":
                variable *= Mul(ivalue, multiplier);
                break;
            case "/=":
                // Integer division truncates, and a rounded operand of zero makes it throw
                // DivideByZeroException.
                variable /= Mul(ivalue, multiplier);
                break;
            case ">=":
                variable = Mathf.Max(variable , ivalue);
                break;
            default:
                throw new NotImplementedException();
        }
    }

    private static int Mul(int ivalue, float multiplier) {
        // The scaled operand is rounded back to an int, e.g. 3 * 0.4 = 1.2 becomes 1.
        return Mathf.RoundToInt(ivalue * multiplier);
    }

    static bool IsOp(char c) {
        return c == '+' || c == '=' || c == '-' || c == '*' || c == '/' || c == '>';
    }

    public void Activate(Game game, Technology technology, IUpgradeIntercept intercept) {
        // Splitting on both line endings lets texts saved with either style parse the same way,
        // and blank lines are dropped.
        foreach (var command in ImpulseCommands.Split(new[] {"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries)) {
            string cmd, cmdItm, cmdProp, op, value;
            SplitCommand(command, out cmd, out cmdItm, out cmdProp, out op, out value);

            // Resource id -1 marks "nothing to deliver"; only the three Resource cases replace it,
            // so World, Game and unknown lines deliver nothing.
            var resources = new ResourceSet(-1,0);
            switch (cmd) {
                case "Resource1":
                    resources = ApplyModifierR(game ,0, op, value);
                    break;
                case "Resource2":
                    resources = ApplyModifierR(game, 1, op, value);
                    break;
                case "Resource3":
                    resources = ApplyModifierR(game, 2, op, value);
                    break;
                case "World":
                    var world = game.WorldManager.World;
                    Debug.Log($"SEnding message {cmdItm} to {world} with {value}");
                    // SendMessage calls the method named by the bracketed item on the world's
                    // components, passing the raw value string as its argument.
                    world.SendMessage(cmdItm, value);
                    break;
                case "Game":
                    Debug.Log($"Sending message {cmdItm} to {game} with {value}");
                    game.SendMessage(cmdItm, value);
                    break;
            }
            // The intercept, when given, receives the delta instead of the game, so the resource
            // is not delivered here in that case.
            if (resources.ResourceId >= 0) {
                if (intercept != null) {
                    intercept.Intercept(resources);
                }
                else {
                    game.DeliverResource(resources);
                }
            }
        }
    }

    private ResourceSet ApplyModifierR(Game game, int resourceId, string op, string value ) {
        // Works out what the command would set the amount to and returns only the difference. With
        // 10 in stock, "*=2" gives 20, so a delta of 10 is delivered, and "=4" gives a delta of
        // -6. No multiplier is passed, so it stays 1.
        var original = new ResourceSet(resourceId, game.Resources[resourceId].Amount);
        var resources = original;
        ApplyModifier(ref resources.Amount, op, value);
        resources.Amount -= original.Amount;
        return resources;
    }

    /// <summary>
    /// StateData is a struct, so the caller's value is untouched and the changed copy is returned.
    /// Lines run in order, so "=2" followed by "+=1" ends at 3, while the reverse order ends at 2.
    /// </summary>
    public StateData Apply(StateData state, float multiplier=1) {
        foreach (var command in Commands.Split(new []{"\r\n","\n"}, StringSplitOptions.RemoveEmptyEntries)) {
            string cmd, cmdItm, cmdProp, op, value;

            SplitCommand(command, out cmd, out cmdItm, out cmdProp, out op, out value);
            switch (cmd) {
                case "TapFactor":
                    ApplyModifier(ref state.TapFactor, op, value, multiplier);
                    break;
                case "IdleGrowFactor":
                    ApplyModifier(ref state.IdleGrowFactor, op, value, multiplier);
                    break;
                case "MelonIncomeFactor":
                    ApplyModifier(ref state.MelonIncomeFactor, op, value, multiplier);
                    break;
                case "HarvestBotFactor":
                    ApplyModifier(ref state.HarvestBotFactor, op, value, multiplier);
                    break;
                case "CultivateFactor":
                    ApplyModifier(ref state.CultivateFactor, op, value, multiplier);
                    break;
                case "TerraformSpeedFactor":
                    ApplyModifier(ref state.TerraformSpeedFactor, op, value, multiplier);
                    break;
                case "FruitDoubleYieldChance":
                    ApplyModifier(ref state.FruitDoubleYieldChance, op, value, multiplier);
                    break;
                case "PCPerDay":
                    ApplyModifier(ref state.PlanetCoresPerDay, op, value, multiplier);
                    break;
                case "IdleCollectDuration":
                    ApplyModifier(ref state.IdleCollectDuration, op, value, multiplier);
                    break;
                case "ChainHarvest":
                    ApplyModifier(ref state.ChainHarvest, op, value, multiplier);
                    break;
                case "ChainGrow":
                    ApplyModifier(ref state.ChainGrow, op, value, multiplier);
                    break;
                case "HarvestBotLevel":
                    ApplyModifier(ref state.HarvestBotCount, op, value, multiplier);
                    break;
                case "Seeder":
                    ApplyToolModifier(ref state.Seeder, cmdItm, op, value, multiplier);
                    break;
                case "Hoe":
                    ApplyToolModifier(ref state.Hoe, cmdItm, op, value, multiplier);
                    break;
                case "Pick":
                    ApplyToolModifier(ref state.Pick, cmdItm, op, value, multiplier);
                    break;
                case "Torch":
                    ApplyToolModifier(ref state.Torch, cmdItm, op, value, multiplier);
                    break;
                case "Ability":
                    // The item is the ability's index, as in "Ability[3]=true". The operator is
                    // not read, and value must parse as a bool.
                    var abilityId = int.Parse(cmdItm);
                    // C# uses only the low five bits of a uint shift count, so id 33 sets the same
                    // bit as id 1.
                    var mask = 1u << abilityId;
                    // Clearing first makes "false" switch the ability off and "true" switch it on,
                    // whatever the earlier state.
                    state.AbilityMask &= ~mask;
                    if (bool.Parse(value)) {
                        state.AbilityMask |= mask;
                    }
                    break;
                default:
                    Debug.LogError($"Unknown command: {command} in {this}");
                    break;
            }
        }
        return state;
    }

    /// <summary>
    /// The bracketed item chooses the field: "Stock" is an int, so its values must be whole
    /// numbers, while "Crit" and "DurationFactor" accept decimals. Any other item is logged and
    /// leaves the tool unchanged.
    /// </summary>
    private void ApplyToolModifier(ref StateData.ToolStats tool, string cmdItm, string op, string value, float multiplier = 1f) {
        switch (cmdItm){
            case "Stock":
                ApplyModifier(ref tool.Stock, op, value, multiplier);
                break;
            case "Crit":
                ApplyModifier(ref tool.CriticalChance, op, value, multiplier);
                break;
            case "DurationFactor":
                ApplyModifier(ref tool.DurationFactor, op, value, multiplier);
                break;
            default:
                Debug.LogError($"Cant apply {cmdItm} to tool");
                break;
        }
    }
}
