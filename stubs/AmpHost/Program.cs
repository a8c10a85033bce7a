// Stand-in for the AMP panel: creates the module on new settings, prints the app's console lines and takes
// commands from standard input: settings, set Section.Field value, update, start, stop, users,
// a [JSONMethod] of WebMethods with its argument, or a line for the server's console.
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using ModuleShared;
using SevenDaysModule;

namespace AmpHost
{
    public static class Program
    {
        public static void Main()
        {
            var plugin = new PluginMain(new SevenDaysConfig());
            var app = plugin.App;
            app.ConsoleOutput += Console.WriteLine;
            var sections = plugin.Config.GetType().GetFields().ToDictionary(f => f.Name, f => f.GetValue(plugin.Config));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', 3);
                var method = typeof(WebMethods).GetMethod(words[0]);
                try
                {
                    if (line == "settings")
                    {
                        foreach (var (sectionName, section) in sections)
                            foreach (var field in section.GetType().GetFields().Where(f => f.IsDefined(typeof(WebSettingAttribute))))
                            {
                                Console.WriteLine($"{sectionName}.{field.Name}: {field.GetCustomAttribute<WebSettingAttribute>().Name} = {field.GetValue(section)}");
                                var source = field.GetCustomAttribute<StringSelectionSourceAttribute>();
                                if (source != null)
                                    Console.WriteLine("    choices: " + string.Join(", ", ((IEnumerable)source.SourceType.GetMethod(source.MethodName).Invoke(null, new object[] { null, app })).Cast<object>()));
                            }
                    }
                    else if (words[0] == "set")
                    {
                        var name = words.ElementAtOrDefault(1)?.Split('.', 2) ?? new[] { "" };
                        sections.TryGetValue(name[0], out var section);
                        var field = section?.GetType().GetField(name.Last());
                        if (field == null || words.Length < 3)
                            throw new ArgumentException("Usage: set Section.Field value, naming a setting that exists.");
                        field.SetValue(section, field.FieldType.IsEnum ? Enum.Parse(field.FieldType, words[2]) : Convert.ChangeType(words[2], field.FieldType));
                    }
                    else if (line == "update")
                        app.Update();
                    else if (line == "start")
                        app.Start();
                    else if (line == "stop")
                        app.Stop();
                    else if (line == "users")
                        foreach (var user in app.Users)
                            Console.WriteLine($"{user.Id} {user.Name} {user.SessionID}");
                    else if (method?.IsDefined(typeof(JSONMethodAttribute)) == true)
                        method.Invoke(plugin.WebMethods, new object[] { words.ElementAtOrDefault(1) });
                    else
                        app.WriteLine(line);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error: " + (e.InnerException ?? e).Message);
                }
            }
        }
    }
}
