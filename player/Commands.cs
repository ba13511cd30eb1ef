// The user's actions as typed commands, one a line:
//   set  <Class>.<field>[.<field>...] <value>   text of an input/text, option index or text of a dropdown,
//                                               true/false of a toggle, a plain field's value
//   call <Class>.<Method> [arg ...]             what a button's OnClick does; frames then run until the
//                                               coroutines and requests it started have settled
//   show <Class>.<field>[.<field>...]           its text/value; for a GameObject or Transform, whether it
//                                               is active and the texts of what is under it
//   frames <n>                                  runs n frames
// <Class> is the scene's component of that class (added on a new GameObject at first use), or the
// n-th one as <Class>[n]; a class that is no component names its static members.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Player
{
    public static class Commands
    {
        const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

        /// <summary>Runs one command line; answers what it prints.</summary>
        public static string Run(string line)
        {
            // Surrounding spaces are dropped first, so an indented line still parses, and a blank
            // line or one starting with # prints nothing.
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return null;
            // The verb is the text before the first space and the rest is everything after it,
            // trimmed. For example, "call  Foo.Bar 1" gives verb "call" and rest "Foo.Bar 1".
            var verb = line.Split(' ')[0];
            var rest = line.Substring(verb.Length).Trim();
            // Every failure becomes printed text. An unresolved name prints "unknown: …". An
            // exception thrown inside an invoked method is logged, frames are settled and its
            // inner message is printed as "error: …". Anything else, such as a bad number after
            // frames, prints "error: …" too.
            try
            {
                switch (verb)
                {
                    // Only set and call report a user action to the engine; show and frames leave
                    // it alone.
                    case "set": Engine.UserActed(); return Set(rest);
                    case "call": Engine.UserActed(); return Call(rest);
                    case "show": return Show(rest);
                    // The frame count is parsed with int.Parse, so "frames x" falls to the generic
                    // catch and prints an error.
                    case "frames": Engine.Frames(int.Parse(rest)); return null;
                    default: return "unknown command: " + verb;
                }
            }
            catch (UnknownName e) { return "unknown: " + e.Message; }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); Engine.Settle(); return "error: " + e.InnerException.Message; }
            catch (Exception e) { return "error: " + e.Message; }
        }

        /// <summary>
        /// It carries the name that could not be resolved; Run turns it into "unknown: " plus that
        /// name.
        /// </summary>
        sealed class UnknownName : Exception { public UnknownName(string name) : base(name) { } }

        static string Set(string rest)
        {
            // The path ends at the first space, and the value is all the rest, spaces included.
            // With no space the value is empty.
            int space = rest.IndexOf(' ');
            string path = space < 0 ? rest : rest.Substring(0, space), value = space < 0 ? "" : rest.Substring(space + 1);
            // Resolve is asked for a member, so a one-segment path such as "set Foo 3" throws
            // UnknownName instead of writing to the component itself.
            var (owner, member) = Resolve(path, true);
            // The member's current value decides how to write. A UI control gets its own text,
            // value or isOn set, while the field keeps pointing at the same control.
            object current = Get(owner, member);
            switch (current)
            {
                case TMP_InputField f: f.text = value; break;
                case TMP_Text t: t.text = value; break;
                case TMP_Dropdown d:
                    // A number is taken as an option index, anything else as an option's text.
                    // With options Today and This week, "This week" and "1" both select index 1.
                    int index = int.TryParse(value, out var i) ? i : d.options.FindIndex(o => o.text == value);
                    if (index < 0) return "no option " + value;
                    d.value = index; break;
                // bool.Parse accepts true or false in any letter case; float values are read with
                // the invariant culture, so "0.5" needs a dot.
                case Toggle t: t.isOn = bool.Parse(value); break;
                case Slider s: s.value = float.Parse(value, CultureInfo.InvariantCulture); break;
                // Other members get the text converted to their declared field or property type,
                // then written by reflection.
                default: SetMember(owner, member, Convert(value, MemberType(owner, member))); break;
            }
            // One frame always runs after a successful set.
            Engine.Frame();
            return null;
        }

        static string Call(string rest)
        {
            // Arguments are split on whitespace, and double-quoted text stays one argument without
            // its quotes. For example, `Foo.Save "New Delhi" 3` gives Foo.Save, New Delhi and 3.
            var parts = Regex.Matches(rest, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
            var path = parts[0];
            // The method name is what follows the last dot; everything before it is resolved as a
            // value, so "Foo.items[0].Open" calls Open on the first element of items.
            int dot = path.LastIndexOf('.');
            if (dot < 0) throw new UnknownName(path);
            var target = Value(path.Substring(0, dot));
            var name = path.Substring(dot + 1);
            var args = parts.Skip(1).ToArray();
            // A class that is no component resolves to its Type, and its methods are then looked
            // up on that Type, which in practice reaches its static ones.
            var type = target as Type ?? target.GetType();
            // Overloads are chosen by count alone: first a method with exactly as many parameters
            // as arguments, then one whose required parameters fit. Argument types are not
            // compared, so the first such match in GetMethods order wins.
            var method = type.GetMethods(Any).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args.Length)
                ?? type.GetMethods(Any).FirstOrDefault(m => m.Name == name && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length)
                ?? throw new UnknownName(path);
            var ps = method.GetParameters();
            // Given arguments are converted to their parameter types; missing trailing ones take
            // the parameter's default value.
            var values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            var result = method.Invoke(method.IsStatic ? null : target, values);
            // A returned IEnumerator is run as a coroutine on the target if it is a MonoBehaviour,
            // else on the first MonoBehaviour the engine lists. First throws when there is none,
            // which prints as an error.
            if (result is IEnumerator e) ((target as MonoBehaviour) ?? Engine.AllComponents().OfType<MonoBehaviour>().First()).StartCoroutine(e);
            Engine.Settle();
            // Void methods, null results and coroutines print nothing; any other result is printed
            // through Text.
            return result == null || result is IEnumerator || method.ReturnType == typeof(void) ? null : Text(result);
        }

        /// <summary>
        /// A one-segment path shows the root itself, so "show Foo" prints the tree of Foo's
        /// GameObject.
        /// </summary>
        static string Show(string path) => Text(Value(path));

        // ---- names ----
        static object Value(string path) { var (o, m) = Resolve(path, false); return m == null ? o : Get(o, m); }

        /// <summary>
        /// Every segment but the last is walked with Get, and the owner is returned with the last
        /// segment's name. For "A.b.c" it returns (value of A.b, "c"). A null midway throws, naming
        /// the segment where it happened.
        /// </summary>
        static (object owner, string member) Resolve(string path, bool needMember)
        {
            var segments = Split(path);
            if (segments.Count == 1 && !needMember) return (Root(segments[0]), null);
            object o = Root(segments[0]);
            for (int i = 1; i < segments.Count - 1; i++) o = Get(o, segments[i]) ?? throw new UnknownName(path + " (null at " + segments[i] + ")");
            return (o, segments.Count > 1 ? segments[^1] : throw new UnknownName(path));
        }

        /// <summary>
        /// Each dot-separated part yields its name and then one entry per bracket, so
        /// "Foo[1].items[2][0]" becomes Foo[1], items, [2], [0].
        /// </summary>
        static List<string> Split(string path)
        {
            var list = new List<string>();
            foreach (var part in path.Split('.'))
            {
                var m = Regex.Match(part, @"^([^\[]*)((\[[^\]]*\])*)$");
                if (m.Groups[1].Value != "") list.Add(m.Groups[1].Value);
                foreach (Match k in Regex.Matches(m.Groups[2].Value, @"\[([^\]]*)\]")) list.Add("[" + k.Groups[1].Value + "]");
            }
            // Class[n] names the n-th component of the class.
            if (list.Count > 1 && list[1].StartsWith("[")) { list[0] += list[1]; list.RemoveAt(1); }
            return list;
        }

        /// <summary>
        /// An optional trailing [n] selects the n-th match and defaults to 0. Active objects come
        /// before inactive ones, and the sort keeps the engine's order within each group.
        /// </summary>
        static object Root(string name)
        {
            int index = 0;
            var m = Regex.Match(name, @"^(.*)\[(\d+)\]$");
            if (m.Success) { name = m.Groups[1].Value; index = int.Parse(m.Groups[2].Value); }
            var type = FindType(name) ?? throw new UnknownName(name);
            // A type that is not a Component is returned as the Type itself, and later lookups on
            // it reach static members.
            if (!typeof(Component).IsAssignableFrom(type)) return type;
            var all = Engine.AllComponents().Where(type.IsInstanceOfType).OrderBy(c => c.gameObject.activeInHierarchy ? 0 : 1).ToList(); // prefabs (inactive) last
            // When no component of the class exists, one is made through the engine and any [n] is
            // not checked, so "Foo[3]" then gives that single new one.
            if (all.Count == 0) return Engine.FindOrCreate(type);
            // An index at or past the count, such as Foo[2] with two matches, throws UnknownName.
            return index < all.Count ? all[index] : throw new UnknownName(name + "[" + index + "]");
        }

        /// <summary>
        /// The name may be simple, full, or full with '.' for nested types, so both "BillType" and
        /// "BillingManager.BillType" match the nested enum. Types in Scene.App win, then top-level
        /// types over nested ones.
        /// </summary>
        static Type FindType(string name) =>
            new[] { Scene.App, typeof(Engine).Assembly }.SelectMany(a => a.GetTypes())
                .Where(t => t.Name == name || t.FullName == name || t.FullName?.Replace('+', '.') == name)
                .OrderBy(t => t.Assembly == Scene.App ? 0 : 1).ThenBy(t => t.IsNested ? 1 : 0).FirstOrDefault();

        static object Get(object o, string member)
        {
            if (member.StartsWith("["))
            {
                // A bracket key looks up a dictionary entry by its key's ToString, a list element
                // by integer index, or a Transform's child by index. Any other owner throws.
                var key = member.Substring(1, member.Length - 2);
                if (o is IDictionary d) { foreach (DictionaryEntry e in d) if (e.Key.ToString() == key) return e.Value; throw new UnknownName(member); }
                if (o is IList l) return l[int.Parse(key)];
                if (o is Transform t) return t.GetChild(int.Parse(key));
                throw new UnknownName(member);
            }
            // A dictionary that is no component also takes plain names as keys, so "prices.Rent"
            // reads the same as "prices[Rent]".
            if (o is IDictionary dict && !(o is Component)) return Get(o, "[" + member + "]");
            var type = o as Type ?? o.GetType();
            var target = o is Type ? null : o;
            // A field is tried before a property, and indexed properties are skipped. Static
            // members are read with a null target when the owner is a Type.
            var f = type.GetField(member, Any);
            if (f != null) return f.GetValue(target);
            var p = type.GetProperty(member, Any);
            if (p != null && p.GetIndexParameters().Length == 0) return p.GetValue(target);
            // A null from Transform.Find goes back to Resolve, which reports it as "null at" that
            // segment when it is not the last one.
            if (((o as Transform)?.gameObject ?? o as GameObject) is GameObject g) return (object)g.GetComponentsInChildren<Component>(true).FirstOrDefault(c => c.gameObject == g && c.GetType().Name == member) ?? g.transform.Find(member); // its component of that class, or child
            throw new UnknownName(type.Name + "." + member);
        }

        static Type MemberType(object o, string member)
        {
            var type = o as Type ?? o.GetType();
            // It gives the declared type that Set converts its text into: the field's type first,
            // else the property's.
            return type.GetField(member, Any)?.FieldType ?? type.GetProperty(member, Any)?.PropertyType ?? throw new UnknownName(member);
        }

        static void SetMember(object o, string member, object value)
        {
            var type = o as Type ?? o.GetType();
            var target = o is Type ? null : o;
            var f = type.GetField(member, Any);
            // Like Get, it writes a field in preference to a property of the same name.
            if (f != null) f.SetValue(target, value); else type.GetProperty(member, Any).SetValue(target, value);
        }

        static object Convert(string s, Type t)
        {
            // The text is converted by the parameter's target type. Enums ignore case, so
            // "salesinvoice" works. Numbers use the invariant culture. A component, GameObject or
            // Transform argument is itself a path resolved with Value. Anything else is read as
            // JSON, e.g. ["a","b"] for a list of strings.
            if (t == typeof(string)) return s;
            if (t.IsEnum) return Enum.Parse(t, s, true);
            if (t == typeof(bool)) return bool.Parse(s);
            if (t.IsPrimitive || t == typeof(decimal)) return System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
            if (typeof(Component).IsAssignableFrom(t) || t == typeof(GameObject) || t == typeof(Transform)) return Value(s);
            return JsonConvert.DeserializeObject(s, t);
        }

        // ---- what is shown ----
        static string Text(object v)
        {
            // The order of cases matters. UI controls and Image come before the Component
            // fallback, and numbers use IFormattable with the invariant culture, so 1.5 prints
            // "1.5". bool is not IFormattable and prints True or False.
            switch (v)
            {
                case null: return "null";
                case string s: return s;
                case TMP_InputField f: return f.text;
                case TMP_Text t: return t.text;
                // A dropdown prints its index and option text, e.g. "1 This week", or only the
                // index when it lies outside the options.
                case TMP_Dropdown d: return d.options.Count > d.value ? d.value + " " + d.options[d.value].text : d.value.ToString();
                case Toggle t: return t.isOn.ToString();
                case Slider s: return s.value.ToString(CultureInfo.InvariantCulture);
                case Image i: return "fillAmount " + i.fillAmount.ToString(CultureInfo.InvariantCulture);
                case GameObject g: return Tree(g);
                case Transform t: return Tree(t.gameObject);
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                case bool b: return b.ToString();
                case Component c: return Tree(c.gameObject);
                default:
                    // Plain objects print as JSON, skipping reference loops and members that fail
                    // to serialize, with nesting capped at six levels.
                    return JsonConvert.SerializeObject(v, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, Error = (s, e) => e.ErrorContext.Handled = true, MaxDepth = 6 });
            }
        }

        // Whether it is active, and the texts of what is under it (active ones).
        static string Tree(GameObject g)
        {
            // The first line comes from activeSelf, the object's own flag, whatever its parents'
            // state.
            var sb = new StringBuilder(g.activeSelf ? "active" : "inactive");
            foreach (var c in g.GetComponentsInChildren<Component>(false))
            {
                // An input field's text is listed once: a TMP_Text whose parent holds a
                // TMP_InputField is skipped, because the field's own text already covers it.
                string t = c is TMP_InputField f ? f.text : c is TMP_Text x && !(c.transform.parent != null && c.transform.parent.TryGetComponent<TMP_InputField>(out _)) ? x.text : null;
                if (!string.IsNullOrEmpty(t)) sb.Append("\n  ").Append(t);
            }
            return sb.ToString();
        }
    }
}
