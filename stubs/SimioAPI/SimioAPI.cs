// Stand-in for the simulation host's API (namespaces SimioAPI and SimioAPI.Extensions).
// The host program can't be had here and is not rebuilt: this holds only the types and members
// that the add-in, the example host and the tests call, over a small library of object and link
// types, so that the add-in's code can run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace SimioAPI
{
    /// <summary>A design add-in: the host lists it by Name, Icon and Description and runs Execute on a click.</summary>
    public interface IDesignAddIn
    {
        string Name { get; }
        string Description { get; }
        Image Icon { get; }
        void Execute(IDesignContext context);
    }

    public interface IDesignContext
    {
        Model ActiveModel { get; }
    }

    public class DesignContext : IDesignContext
    {
        public Model ActiveModel { get; set; }
    }

    /// <summary>A type of the model's library. Object types have node labels; link types have none.</summary>
    public class ObjectType
    {
        static readonly string[] objectProperties = { "Name", "Center", "Nodes", "Size", "SizeX", "SizeY", "SizeZ", "Rotation", "Solo", "GroupQuantity", "Shape" };
        static readonly string[] linkProperties = { "Name", "Length", "DisplayType" };

        internal static readonly Dictionary<string, ObjectType> Library = new[]
        {
            new ObjectType("Source", new[] { "Output" }, "InterarrivalTime", "EntityType"),
            new ObjectType("Server", new[] { "Input", "Output" }, "ProcessingTime", "StateLevel", "StateLevelInitial"),
            new ObjectType("Sink", new[] { "Input" }, "TimeInSystem"),
            new ObjectType("Connector", null),
            new ObjectType("Path", null),
            new ObjectType("Conveyor", null),
        }.ToDictionary(t => t.Name);

        /// <summary>Properties that only the host writes.</summary>
        internal static readonly string[] ReadOnly = { "TimeInSystem" };

        /// <summary>The only values that a link's DisplayType takes; the first is its default.</summary>
        internal static readonly string[] DisplayTypes = { "Default", "Line", "Track" };

        public string Name { get; }
        internal string[] NodeLabels { get; }
        internal string[] PropertyNames { get; }

        ObjectType(string name, string[] nodeLabels, params string[] ownProperties)
        {
            Name = name;
            NodeLabels = nodeLabels ?? new string[0];
            PropertyNames = (nodeLabels == null ? linkProperties : objectProperties).Concat(ownProperties).ToArray();
        }
    }

    public class Model
    {
        public Facility Facility { get; } = new Facility();
        public Elements Elements { get; } = new Elements();

        public void BulkUpdate(Action<Model> update)
        {
            update(this);
        }
    }

    public class Facility
    {
        public Facility()
        {
            var objects = new IntelligentObjects();
            IntelligentObjects = objects;
            Links = new Links(objects);
        }

        public IIntelligentObjects IntelligentObjects { get; }
        public Links Links { get; }
    }

    public interface IIntelligentObjects : IEnumerable<IIntelligentObject>
    {
        /// <summary>True for the name of a type of the library or of an object in the facility.</summary>
        bool Contains(string name);
        IIntelligentObject AddFacilityObject(string typeName);
        bool TryGetValue(string name, out IIntelligentObject value);
    }

    public class IntelligentObjects : IIntelligentObjects
    {
        readonly List<IIntelligentObject> items = new List<IIntelligentObject>();

        public bool Contains(string name)
        {
            return ObjectType.Library.ContainsKey(name) || TryGetValue(name, out _);
        }

        public IIntelligentObject AddFacilityObject(string typeName)
        {
            var type = ObjectType.Library[typeName];
            return Add(new IntelligentObject(type, type.Name + (items.Count(o => o.Type == type) + 1)));
        }

        internal IIntelligentObject Add(IIntelligentObject item)
        {
            items.Add(item);
            return item;
        }

        public bool TryGetValue(string name, out IIntelligentObject value)
        {
            value = items.FirstOrDefault(o => o.ToString() == name);
            return value != null;
        }

        public IEnumerator<IIntelligentObject> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IIntelligentObject
    {
        ObjectType Type { get; }
        PropertyList Properties { get; }
        NodeList Nodes { get; }
    }

    /// <summary>An object of the facility; its name is its Name property.</summary>
    public class IntelligentObject : IIntelligentObject
    {
        internal IntelligentObject(ObjectType type, string name)
        {
            Type = type;
            Properties = new PropertyList(type.PropertyNames.Select(p => new Property(p,
                ObjectType.ReadOnly.Contains(p), p == "DisplayType" ? ObjectType.DisplayTypes : null)));
            Properties.GetProperty("Name").Value = name;
            Nodes = new NodeList(type.NodeLabels.Select(label => new ObjectNode(this, label)));
        }

        public ObjectType Type { get; }
        public PropertyList Properties { get; }
        public NodeList Nodes { get; }

        public override string ToString() => Properties.GetProperty("Name").Value;
    }

    /// <summary>A link of the facility between two object nodes.</summary>
    public class Link : IntelligentObject
    {
        internal Link(ObjectType type, IObjectNode begin, IObjectNode end) : base(type, begin + "_" + end)
        {
            Begin = begin;
            End = end;
        }

        public IObjectNode Begin { get; }
        public IObjectNode End { get; }
    }

    public class Links
    {
        readonly IntelligentObjects objects;

        internal Links(IntelligentObjects objects)
        {
            this.objects = objects;
        }

        public Link CreateLink(string typeName, IObjectNode from, IObjectNode to)
        {
            return (Link)objects.Add(new Link(ObjectType.Library[typeName], from, to));
        }
    }

    public interface IProperty
    {
        string Name { get; }
        bool IsReadOnly { get; }
        /// <summary>The stored text. A write to a read-only property, or of a value off its list of choices, is ignored.</summary>
        string Value { get; set; }
    }

    public class Property : IProperty
    {
        readonly string[] choices;
        string value;

        internal Property(string name, bool isReadOnly, string[] choices)
        {
            Name = name;
            IsReadOnly = isReadOnly;
            this.choices = choices;
            value = choices?[0] ?? "";
        }

        public string Name { get; }
        public bool IsReadOnly { get; }

        public string Value
        {
            get { return value; }
            set
            {
                if (!IsReadOnly && (choices == null || choices.Contains(value)))
                    this.value = value;
            }
        }
    }

    public class PropertyList : IEnumerable<IProperty>
    {
        readonly List<IProperty> items;

        internal PropertyList(IEnumerable<IProperty> items)
        {
            this.items = items.ToList();
        }

        /// <summary>The property of that name, or null where the object's type has none.</summary>
        public IProperty GetProperty(string name) => items.FirstOrDefault(p => p.Name == name);

        public IEnumerator<IProperty> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IObjectNode
    {
        IIntelligentObject Owner { get; }
        string Label { get; }
    }

    public class ObjectNode : IObjectNode
    {
        internal ObjectNode(IIntelligentObject owner, string label)
        {
            Owner = owner;
            Label = label;
        }

        public IIntelligentObject Owner { get; }
        public string Label { get; }

        public override string ToString() => Owner + "." + Label;
    }

    public class NodeList
    {
        readonly List<IObjectNode> items;

        internal NodeList(IEnumerable<IObjectNode> items)
        {
            this.items = items.ToList();
        }

        /// <summary>The node with that label, or null.</summary>
        public IObjectNode GetObjectNode(string label) => items.FirstOrDefault(n => n.Label == label);
    }

    public interface IElement
    {
        string Name { get; }
    }

    public class Element : IElement
    {
        internal Element(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>The model's named elements; a new model has none.</summary>
    public class Elements
    {
        readonly List<IElement> items = new List<IElement>();

        public IElement Add(string name)
        {
            var element = new Element(name);
            items.Add(element);
            return element;
        }

        public bool Contains(string name) => TryGetValue(name, out _);

        public bool TryGetValue(string name, out IElement value)
        {
            value = items.FirstOrDefault(e => e.Name == name);
            return value != null;
        }
    }
}

namespace SimioAPI.Extensions
{
    public static class PropertyListExtensions
    {
        /// <summary>Stores the text as it is in the named property (see <see cref="IProperty.Value"/>).</summary>
        public static void SetPropertyValue(this PropertyList properties, string name, string value)
        {
            properties.GetProperty(name).Value = value;
        }

        public static string GetPropertyValue(this PropertyList properties, string name)
        {
            return properties.GetProperty(name).Value;
        }
    }
}
