// Stand-in for the paid Aspose.Tasks package, holding only the members this library calls.
// It reads Microsoft Project XML (MSPDI) alone and refuses every licence.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

[assembly: InternalsVisibleTo("ProjectTasks.Tests")]

namespace Aspose.Tasks
{
    public class License
    {
        /// <summary>
        /// Set only by the test assembly's own call, so that its tests begin behind the licence check.
        /// </summary>
        internal static bool AcceptedByTests;

        public void SetLicense(string licenseName)
        {
            if (!AcceptedByTests)
                throw new InvalidOperationException($"Licence '{licenseName}' refused: this stand-in accepts none.");
        }
    }

    /// <summary>Keys are the MSPDI element names read.</summary>
    public static class Tsk
    {
        public const string Id = "ID", Name = "Name", IsMilestone = "Milestone", Start = "Start", Finish = "Finish",
            Duration = "Duration", Work = "Work", ConstraintType = "ConstraintType", ConstraintDate = "ConstraintDate";
    }

    public static class Asn
    {
        public const string Resource = "ResourceUID", Work = "Work";
    }

    public static class Rsc
    {
        public const string Name = "Name";
    }

    public enum ConstraintType
    {
        Undefined, AsSoonAsPossible, AsLateAsPossible, MustStartOn, MustFinishOn,
        StartNoEarlierThan, StartNoLaterThan, FinishNoEarlierThan, FinishNoLaterThan
    }

    public readonly record struct NullableBool(bool Value)
    {
        public static explicit operator bool(NullableBool value) => value.Value;
    }

    public readonly record struct Duration(TimeSpan TimeSpan);

    /// <summary>
    /// A plan element read by key; a value absent from the file reads as its type's default.
    /// </summary>
    public abstract class Entity
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public T Get<T>(string key) => Values.TryGetValue(key, out var value) ? (T)value : default;
    }

    public class Resource : Entity
    {
    }

    public class ResourceAssignment : Entity
    {
    }

    public class Task : Entity
    {
        public readonly List<Task> Predecessors = new(), Successors = new(), Children = new();
        public readonly List<ResourceAssignment> Assignments = new();
    }

    public class Project
    {
        static readonly XNamespace Ns = "http://schemas.microsoft.com/project";

        public Task RootTask { get; }

        public Project(Stream stream)
        {
            var plan = XDocument.Load(stream).Root;
            var resources = plan.Elements(Ns + "Resources").Elements(Ns + "Resource")
                .ToDictionary(element => Int(element, "UID"), element => Read(new Resource(), element, Rsc.Name));
            var tasks = new Dictionary<int, Task>();
            var lastAtLevel = new Dictionary<int, Task>();
            var links = new List<(Task, int)>();
            foreach (var element in plan.Elements(Ns + "Tasks").Elements(Ns + "Task"))
            {
                var task = Read(new Task(), element, Tsk.Id, Tsk.Name, Tsk.IsMilestone, Tsk.Start, Tsk.Finish,
                    Tsk.Duration, Tsk.Work, Tsk.ConstraintType, Tsk.ConstraintDate);
                tasks[Int(element, "UID")] = task;
                var level = Int(element, "OutlineLevel");
                // A task is a child of the nearest task before it whose outline level is one less.
                if (level == 0)
                    RootTask ??= task;
                else if (lastAtLevel.TryGetValue(level - 1, out var parent))
                    parent.Children.Add(task);
                lastAtLevel[level] = task;
                links.AddRange(element.Elements(Ns + "PredecessorLink").Select(link => (task, Int(link, "PredecessorUID"))));
            }
            foreach (var (task, predecessorUid) in links)
            {
                if (tasks.TryGetValue(predecessorUid, out var predecessor))
                {
                    task.Predecessors.Add(predecessor);
                    predecessor.Successors.Add(task);
                }
            }
            foreach (var element in plan.Elements(Ns + "Assignments").Elements(Ns + "Assignment"))
            {
                if (tasks.TryGetValue(Int(element, "TaskUID"), out var task))
                {
                    var assignment = Read(new ResourceAssignment(), element, Asn.Work);
                    // MSPDI writes -65535 for "no resource", which matches no UID and so reads as null.
                    assignment.Values[Asn.Resource] = resources.GetValueOrDefault(Int(element, "ResourceUID"));
                    task.Assignments.Add(assignment);
                }
            }
        }

        static int Int(XElement element, string name) => (int?)element.Element(Ns + name) ?? 0;

        static T Read<T>(T entity, XElement element, params string[] keys) where T : Entity
        {
            foreach (var key in keys)
            {
                var value = element.Element(Ns + key);
                if (value != null)
                    entity.Values[key] = key switch
                    {
                        Tsk.Id => (int)value,
                        Tsk.Name => value.Value,
                        Tsk.IsMilestone => new NullableBool((int)value != 0),
                        Tsk.Duration or Tsk.Work => new Duration((TimeSpan)value),
                        // MSPDI numbers constraints from 0 for AsSoonAsPossible.
                        Tsk.ConstraintType => (ConstraintType)((int)value + 1),
                        _ => (DateTime)value
                    };
            }
            return entity;
        }
    }
}
