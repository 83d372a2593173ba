// Stand-in for the runbook host's SDK assembly Microsoft.SystemCenter.Orchestrator.Integration,
// which no package registry serves. It holds only the attributes and interfaces that src/ uses,
// with the members src/ calls, plus plain host-side classes (ActivityDesigner, ActivityRequest,
// ActivityResponse) that do the host's part: keep what an activity designs and publishes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SystemCenter.Orchestrator.Integration
{
    /// <summary>
    /// Marks a class as an activity that the host lists by its name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public ActivityAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public string Description { get; set; }
        public bool ShowFilters { get; set; } = true;
    }

    /// <summary>
    /// Marks a class whose outputs the host can publish as one data item.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityDataAttribute : Attribute
    {
        public ActivityDataAttribute()
        {
        }

        public ActivityDataAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Marks the property through which the host hands an activity its configuration object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ActivityConfigurationAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a configuration property that the host fills from the value given under its label.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ActivityInputAttribute : Attribute
    {
        public ActivityInputAttribute(string label)
        {
            Label = label;
        }

        public string Label { get; }
        public object Default { get; set; }
        public bool PasswordProtected { get; set; }
    }

    /// <summary>
    /// Marks a property that the host publishes under its label.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ActivityOutputAttribute : Attribute
    {
        public ActivityOutputAttribute()
        {
        }

        public ActivityOutputAttribute(string label)
        {
            Label = label;
        }

        public string Label { get; }
        public string Description { get; set; }
    }

    /// <summary>
    /// Marks an output that a runbook may filter published items on.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ActivityFilterAttribute : Attribute
    {
    }

    /// <summary>
    /// An activity: the host calls Design to learn its inputs and outputs, then Execute.
    /// </summary>
    public interface IActivity
    {
        void Design(IActivityDesigner designer);
        void Execute(IActivityRequest request, IActivityResponse response);
    }

    /// <summary>
    /// What an activity declares while it is designed.
    /// </summary>
    public interface IActivityDesigner
    {
        ActivityInputDesign AddInput(string name);
        ActivityOutputDesign AddOutput(string name);
        void AddCorellatedData(Type type);
    }

    /// <summary>
    /// The input values of one run.
    /// </summary>
    public interface IActivityRequest
    {
        ActivityInputValues Inputs { get; }
    }

    /// <summary>
    /// What an activity publishes in one run.
    /// </summary>
    public interface IActivityResponse
    {
        IFilteredPublisher WithFiltering();
        void Publish(Dictionary<string, object> values);
        void Publish(string name, object value);
    }

    /// <summary>
    /// Publishes data items; returns how many were published.
    /// </summary>
    public interface IFilteredPublisher
    {
        int PublishRange(IEnumerable items);
    }

    /// <summary>
    /// One declared input: whether it is required and the values its list browser offers.
    /// </summary>
    public class ActivityInputDesign
    {
        public ActivityInputDesign(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool Required { get; private set; } = true;
        public string[] ListValues { get; private set; } = new string[0];

        public ActivityInputDesign WithListBrowser(params string[] values)
        {
            ListValues = values;
            return this;
        }

        public ActivityInputDesign NotRequired()
        {
            Required = false;
            return this;
        }
    }

    /// <summary>
    /// One declared output: whether it is a number and its description.
    /// </summary>
    public class ActivityOutputDesign
    {
        public ActivityOutputDesign(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public bool IsNumber { get; private set; }
        public string Description { get; private set; } = "";

        public ActivityOutputDesign AsNumber()
        {
            IsNumber = true;
            return this;
        }

        public ActivityOutputDesign WithDescription(string description)
        {
            Description = description;
            return this;
        }
    }

    /// <summary>
    /// Input values by input name; the host hands on no value for an input that was not given.
    /// </summary>
    public class ActivityInputValues
    {
        readonly IDictionary<string, string> values;

        public ActivityInputValues(IDictionary<string, string> values)
        {
            this.values = values;
        }

        public bool Contains(string name)
        {
            return values.ContainsKey(name);
        }

        public ActivityInputValue this[string name]
        {
            get
            {
                // Reading an input that was not given throws KeyNotFoundException
                return new ActivityInputValue(values[name]);
            }
        }
    }

    /// <summary>
    /// One input value.
    /// </summary>
    public class ActivityInputValue
    {
        readonly string value;

        public ActivityInputValue(string value)
        {
            this.value = value;
        }

        public string AsString()
        {
            return value;
        }
    }

    /// <summary>
    /// Host-side designer: keeps the inputs, outputs and correlated types an activity declares.
    /// </summary>
    public class ActivityDesigner : IActivityDesigner
    {
        public List<ActivityInputDesign> Inputs { get; } = new List<ActivityInputDesign>();
        public List<ActivityOutputDesign> Outputs { get; } = new List<ActivityOutputDesign>();
        public List<Type> CorrelatedTypes { get; } = new List<Type>();

        public ActivityInputDesign AddInput(string name)
        {
            // Keep the input; it is required until NotRequired is called
            var input = new ActivityInputDesign(name);
            Inputs.Add(input);
            return input;
        }

        public ActivityOutputDesign AddOutput(string name)
        {
            // Keep the output
            var output = new ActivityOutputDesign(name);
            Outputs.Add(output);
            return output;
        }

        public void AddCorellatedData(Type type)
        {
            CorrelatedTypes.Add(type);
        }
    }

    /// <summary>
    /// Host-side request: the values of one run by input name.
    /// </summary>
    public class ActivityRequest : IActivityRequest
    {
        public ActivityRequest(IDictionary<string, string> values)
        {
            Inputs = new ActivityInputValues(values);
        }

        public ActivityInputValues Inputs { get; }
    }

    /// <summary>
    /// Host-side response: keeps every item and every named value published. No runbook filters
    /// are set, so every item passes.
    /// </summary>
    public class ActivityResponse : IActivityResponse, IFilteredPublisher
    {
        public List<object> Items { get; } = new List<object>();
        public List<KeyValuePair<string, object>> Values { get; } = new List<KeyValuePair<string, object>>();

        public IFilteredPublisher WithFiltering()
        {
            return this;
        }

        public int PublishRange(IEnumerable items)
        {
            // Enumerate the items, which is when lazy sequences do their work
            int count = 0;
            foreach (object item in items)
            {
                Items.Add(item);
                count++;
            }
            return count;
        }

        public void Publish(Dictionary<string, object> values)
        {
            Values.AddRange(values);
        }

        public void Publish(string name, object value)
        {
            Values.Add(new KeyValuePair<string, object>(name, value));
        }
    }
}
