/*
 * Converts a project file read by Aspose.Tasks into a tree of plain TaskInfo objects.
 * ImportProject opens the Project and passes its root task to ReadTask. ReadTask copies each
 * task's fields, names its constraint, records linked task ids, totals assignment work per
 * resource and recurses into child tasks. The static constructor applies the license before any
 * import runs.
 */
using Aspose.Tasks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Ixtevo.Objectif.Components.DocumentComposerComponent.GarveRa
{
    public static class ProjectTasksService
    {
        /// <summary>
        /// Runs once before the class is first used, so the license is set before any Project is
        /// built.
        /// </summary>
        static ProjectTasksService()
        {
            LicenseLoader.EnsureLicenseIsLoaded();
        }

        public static TaskInfo ImportProject(Stream fileStream)
        {
            // Returns null only when the project has no root task; otherwise the root's TaskInfo
            // carries the whole tree.
            if (!ReadTask(new Project(fileStream).RootTask, out TaskInfo task))
                return null;
            return task;
        }

        /// <summary>
        /// A null task yields false and a null result, so the caller skips it.
        /// </summary>
        private static bool ReadTask(Task task, out TaskInfo taskInfo)
        {
            if (task == null)
            {
                taskInfo = null;
                return false;
            }
            taskInfo = new TaskInfo
            {
                Id = task.Get<int>(Tsk.Id),
                Name = task.Get<string>(Tsk.Name),
                IsMilestone = (bool)task.Get<NullableBool>(Tsk.IsMilestone),
                Start = task.Get<DateTime>(Tsk.Start),
                Finish = task.Get<DateTime>(Tsk.Finish),
                Duration = task.Get<Duration>(Tsk.Duration).TimeSpan,
                Work = task.Get<Duration>(Tsk.Work).TimeSpan
            };
            // Undefined and the four no-earlier/no-later constraints get fixed names spelled with
            // "Not"; any other constraint type falls back to its enum name.
            switch (task.Get<ConstraintType>(Tsk.ConstraintType))
            {
                case ConstraintType.Undefined:
                    taskInfo.Restriction = "AsSoonAsPossible";
                    break;
                case ConstraintType.StartNoEarlierThan:
                    taskInfo.Restriction = "StartNotEarlierThan";
                    break;
                case ConstraintType.StartNoLaterThan:
                    taskInfo.Restriction = "StartNotLaterThan";
                    break;
                case ConstraintType.FinishNoEarlierThan:
                    taskInfo.Restriction = "FinishNotEarlierThan";
                    break;
                case ConstraintType.FinishNoLaterThan:
                    taskInfo.Restriction = "FinishNotLaterThan";
                    break;
                default:
                    taskInfo.Restriction = task.Get<ConstraintType>(Tsk.ConstraintType).ToString();
                    break;
            }
            taskInfo.RestrictionDate = task.Get<DateTime>(Tsk.ConstraintDate);
            // Links are kept as task Id values rather than TaskInfo references.
            foreach (Task predecessor in task.Predecessors)
                taskInfo.Predecessors.Add(predecessor.Get<int>(Tsk.Id));
            foreach (Task successor in task.Successors)
                taskInfo.Successors.Add(successor.Get<int>(Tsk.Id));
            foreach (ResourceAssignment assignment in task.Assignments)
            {
                Resource resource = assignment.Get<Resource>(Asn.Resource);
                if (resource != null)
                {
                    var assignmentWork = assignment.Get<Duration>(Asn.Work);
                    // Assignments without a resource or with zero work add nothing to
                    // AssignedStaff.
                    if (assignmentWork.TimeSpan.Ticks != 0)
                    {
                        // A resource with no name is keyed by the empty string, so all unnamed
                        // resources share one entry.
                        var resourceName = resource.Get<string>(Rsc.Name) ?? string.Empty;
                        // TryGetValue leaves 0 for a new name; work is summed in ticks, so two
                        // 8-hour assignments for one name give 576000000000 ticks (16 hours).
                        taskInfo.AssignedStaff.TryGetValue(resourceName, out long estimatedWorkDuration);
                        taskInfo.AssignedStaff[resourceName] = estimatedWorkDuration + assignmentWork.TimeSpan.Ticks;
                    }
                }
            }
            // Children are read depth-first in collection order and appended to this task's
            // Children list.
            foreach (Task childTask in task.Children)
            {
                if (ReadTask(childTask, out TaskInfo childTaskInfo))
                    taskInfo.Children.Add(childTaskInfo);
            }
            return true;
        }
    }

    public class TaskInfo
    {
        public long ElementId { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsMilestone { get; set; }
        public TimeSpan Work { get; set; }
        public TimeSpan Duration { get; set; }
        public DateTime Start { get; set; }
        public DateTime Finish { get; set; }
        public string Restriction { get; set; }
        public DateTime RestrictionDate { get; set; }
        public List<TaskInfo> Children = new List<TaskInfo>();
        public List<int> Predecessors = new List<int>();
        public List<int> Successors = new List<int>();
        public Dictionary<string, long> AssignedStaff = new Dictionary<string, long>();

        public override string ToString()
        {
            // Prints this task, then each child's text recursively on new lines; restriction,
            // links and staff are left out.
            return $"Task: {Name}, Id={Id}, IsMileStone={IsMilestone}, Work={Work}, Duration={Duration}, Start={Start}, Finish={Finish} {Environment.NewLine}{string.Join(Environment.NewLine, Children.Select((child) => child.ToString()))}";
        }
    }
}
