/*
 * Tests read plan.xml through ProjectTasksService.ImportProject and check the TaskInfo tree it
 * returns: nesting, task fields, links, printed text, constraint names and per-person work. xUnit
 * builds a new instance for each test, so the constructor sets License.AcceptedByTests before
 * every test; without it SetLicense throws. Each test imports the file again and shares no state.
 */
using Aspose.Tasks;
using Ixtevo.Objectif.Components.DocumentComposerComponent.GarveRa;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

public class ProjectTasksServiceTests
{
    /// <summary>
    /// The tests begin behind the licence check, which the stand-in otherwise never passes.
    /// </summary>
    public ProjectTasksServiceTests() => License.AcceptedByTests = true;

    static TaskInfo ImportPlan()
    {
        using var stream = File.OpenRead("plan.xml");
        return ProjectTasksService.ImportProject(stream);
    }

    [Fact]
    public void ImportsTreeWithFieldsAndLinks()
    {
        var root = ImportPlan();
        Assert.Equal(new[] { "Design", "Review" }, root.Children.Select(child => child.Name));
        var (design, review) = (root.Children[0], root.Children[1]);
        Assert.Equal("Draft", Assert.Single(design.Children).Name);
        Assert.Equal((1, false, true), (design.Id, design.IsMilestone, review.IsMilestone));
        Assert.Equal((new DateTime(2026, 1, 5, 8, 0, 0), new DateTime(2026, 1, 6, 17, 0, 0)), (design.Start, design.Finish));
        Assert.Equal((TimeSpan.FromHours(16), TimeSpan.FromHours(24)), (design.Duration, design.Work));
        // Links hold task ids: Review's single predecessor equals Design's Id of 1.
        Assert.Equal((3, 1), (Assert.Single(design.Successors), Assert.Single(review.Predecessors)));
    }

    [Fact]
    public void ToStringPrintsNestedTree()
    {
        var lines = ImportPlan().ToString().Split(Environment.NewLine).Where(line => line != "").ToArray();
        // Each line starts with the six characters "Task: ", so [6..] strips them and the name
        // ends at the first comma; the root comes first, then children depth-first.
        Assert.Equal(new[] { "Plan", "Design", "Draft", "Review" }, lines.Select(line => line.Split(',')[0][6..]));
        // Work of 24 hours prints in TimeSpan's day form 1.00:00:00, while 16 hours prints as
        // 16:00:00.
        Assert.StartsWith("Task: Design, Id=1, IsMileStone=False, Work=1.00:00:00, Duration=16:00:00, Start=", lines[1]);
    }

    [Fact]
    public void ConstraintNamesAreMapped()
    {
        var root = ImportPlan();
        var design = root.Children[0];
        Assert.Equal(("AsSoonAsPossible", "StartNotEarlierThan", "MustStartOn"), (root.Restriction, design.Restriction, design.Children[0].Restriction));
        Assert.Equal(new DateTime(2026, 1, 5, 8, 0, 0), design.RestrictionDate);
    }

    [Fact]
    public void AssignedStaffSumsWorkPerName()
    {
        var design = ImportPlan().Children[0];
        // AssignedStaff pairs a name with summed work in ticks.
        Assert.Equal(KeyValuePair.Create("Ann", TimeSpan.FromHours(12).Ticks), Assert.Single(design.AssignedStaff));
        // Ann's zero-work assignment and the one with no resource are left out.
        Assert.Equal(KeyValuePair.Create("", TimeSpan.FromHours(2).Ticks), Assert.Single(design.Children[0].AssignedStaff));
    }

    [Fact]
    public void PlanWithoutTasksImportsAsNull()
    {
        // With no Tasks element, no task has outline level 0, so RootTask stays null.
        using var stream = new MemoryStream(Encoding.UTF8.GetBytes("<Project xmlns=\"http://schemas.microsoft.com/project\"/>"));
        Assert.Null(ProjectTasksService.ImportProject(stream));
    }
}
