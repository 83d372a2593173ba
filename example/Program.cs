/*
 * Runs one activity from the command line the way a runbook host would. The arguments after the
 * activity name become label/value pairs. The activity type is found by its [Activity] name in the
 * eXtendedLogging assembly and created. Its configuration object takes the pairs whose labels
 * match [ActivityInput] properties, and those pairs are removed. The program then prints what
 * Design declares, refuses a missing required input, runs Execute with the remaining pairs and
 * prints what was published. Exit code 2 means bad usage or a missing input, 1 means an exception
 * was thrown, and 0 means success.
 */
using Microsoft.SystemCenter.Orchestrator.Integration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace eXtendedLogging
{
    /// <summary>
    /// The start: does the runbook host's part for one activity of the eXtendedLogging assembly.
    /// Usage: example "Activity Name" "Label=value" ...
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: example \"Activity Name\" \"Label=value\" ...");
                return 2;
            }

            // Split the arguments into labels and values
            var given = new Dictionary<string, string>();
            foreach (string arg in args.Skip(1))
            {
                int equals = arg.IndexOf('=');
                if (equals < 0)
                {
                    Console.Error.WriteLine("not Label=value: " + arg);
                    return 2;
                }
                // Only the first '=' splits, so "Filter=a=b" gives label "Filter" and value "a=b".
                // A repeated label keeps its last value.
                given[arg.Substring(0, equals)] = arg.Substring(equals + 1);
            }

            // Find the activity by its name
            Type activityType = Assembly.Load("eXtendedLogging").GetTypes()
                .FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.Name == args[0]);
            // The name must match exactly and case-sensitively, and the first matching type in
            // GetTypes order wins.
            if (activityType == null)
            {
                Console.Error.WriteLine("no activity named " + args[0]);
                return 2;
            }
            // The type must have a public parameterless constructor and implement IActivity.
            var activity = (IActivity)Activator.CreateInstance(activityType);
            try
            {
                // Fill the configuration from the arguments under its input labels
                PropertyInfo configuration = activityType.GetProperties()
                    .First(p => p.GetCustomAttribute<ActivityConfigurationAttribute>() != null);
                // The configuration type also needs a public parameterless constructor. If no
                // property carries [ActivityConfiguration], First throws and the run ends with
                // exit code 1.
                object settings = Activator.CreateInstance(configuration.PropertyType);
                foreach (PropertyInfo property in configuration.PropertyType.GetProperties())
                {
                    string label = property.GetCustomAttribute<ActivityInputAttribute>()?.Label;
                    // Remove takes the pair out of given, so a value used by the configuration is
                    // not passed to Execute and no longer counts as given for required inputs.
                    // ChangeType turns text such as "12" into the property's type, and a failed
                    // conversion ends with exit code 1.
                    if (label != null && given.Remove(label, out string value))
                        property.SetValue(settings, Convert.ChangeType(value, property.PropertyType));
                }
                configuration.SetValue(activity, settings);

                // Design, and print what it declares
                var designer = new ActivityDesigner();
                // The configuration is assigned before Design and Execute, so both can read it.
                activity.Design(designer);
                foreach (ActivityInputDesign input in designer.Inputs)
                    Console.WriteLine("input: " + input.Name + (input.Required ? "" : " (not required)")
                        + (input.ListValues.Length > 0 ? " [" + string.Join(", ", input.ListValues) + "]" : ""));
                foreach (ActivityOutputDesign output in designer.Outputs)
                    Console.WriteLine("output: " + output.Name + (output.IsNumber ? " (number)" : "") + ": " + output.Description);
                // Each correlated data type prints its output labels on one line.
                foreach (Type type in designer.CorrelatedTypes)
                    Console.WriteLine("output: " + string.Join(", ", OutputsOf(type).Select(o => o.Label)));

                // Refuse a required input that was not given
                ActivityInputDesign missing = designer.Inputs.FirstOrDefault(i => i.Required && !given.ContainsKey(i.Name));
                // Only the first missing required input is reported.
                if (missing != null)
                {
                    Console.Error.WriteLine("required input not given: " + missing.Name);
                    return 2;
                }

                // Execute, and print what it published
                var response = new ActivityResponse();
                activity.Execute(new ActivityRequest(given), response);
                foreach (object item in response.Items)
                {
                    Console.WriteLine("published item:");
                    // Each published item prints only its [ActivityOutput] properties, by label.
                    foreach (var (label, property) in OutputsOf(item.GetType()))
                        Console.WriteLine("  " + label + " = " + property.GetValue(item));
                }
                foreach (KeyValuePair<string, object> value in response.Values)
                    Console.WriteLine("published: " + value.Key + " = " + value.Value);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.GetType().Name + ": " + ex.Message);
                return 1;
            }
        }

        /// <summary>
        /// The labels and properties of a data type's [ActivityOutput] properties.
        /// </summary>
        static IEnumerable<(string Label, PropertyInfo Property)> OutputsOf(Type type)
        {
            // A property without [ActivityOutput], or with one built by the parameterless
            // constructor, has a null label and is dropped.
            return type.GetProperties()
                .Select(p => (p.GetCustomAttribute<ActivityOutputAttribute>()?.Label, p))
                .Where(o => o.Label != null);
        }
    }
}
