/*
 * Tests that run the import add-in end to end: Sheet and Workbook write a temporary .xlsx with
 * ClosedXML, Execute runs the add-in on a Model as the host would, and each test asserts on the
 * objects and links the model then holds and on the message-box texts Execute collects. While the
 * add-in's modal dialogs are up, a WinForms timer on the same thread finds the open forms every 50
 * ms, answers the file dialog and closes each message box. Object and Value fetch a facility
 * object, or one of its property values, by name and fail the test when no object has that name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ClosedXML.Excel;
using ImportObjectsAndLinksFromSpreadsheetAddIn;
using SimioAPI;
using SimioAPI.Extensions;
using Xunit;

// The add-in's dialogs are modal; two test threads' dialogs would mix.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AddInTests
{
    [Fact]
    public void ImportsObjectsFromEachObjectsSheet()
    {
        var model = new Model();
        // Objects2 spells its type header "Object Type" and Objects1 spells it "ObjectType", so
        // the assertions cover both spellings.
        var log = Execute(model, Workbook(
            Sheet("Objects1", "ObjectType,Name,PositionX,PositionY,PositionZ,ProcessingTime,InterarrivalTime,StateLevel,SizeX,Rotation",
                "Server,Drill,10,5,2,3.5,,4,2,90",
                "Source,Arrivals,1,2,3,,6,,1,45"),
            Sheet("Objects2", "Object Type,Name,PositionX,PositionY", "Sink,Exit,3,4")));

        Assert.Equal("Server", Object(model, "Drill").Type.Name);
        Assert.Equal("10,5,2", Value(model, "Drill", "Center"));
        Assert.Equal("3.5", Value(model, "Drill", "ProcessingTime"));
        // A number under the StateLevel header ends up in StateLevelInitial, while StateLevel
        // itself stays empty.
        Assert.Equal("4", Value(model, "Drill", "StateLevelInitial"));
        Assert.Equal("", Value(model, "Drill", "StateLevel"));
        Assert.Equal("2", Value(model, "Drill", "SizeX"));
        Assert.Equal("90", Value(model, "Drill", "Rotation"));
        Assert.Equal("6", Value(model, "Arrivals", "InterarrivalTime"));
        Assert.Equal("1,2,3", Value(model, "Arrivals", "Center"));
        // Exit's sheet has no PositionZ column, so the Z part of its Center is 0.
        Assert.Equal("3,4,0", Value(model, "Exit", "Center"));
        Assert.Contains("Loaded 2 objects from Worksheet: Objects1", log);
        Assert.Contains("Loaded 1 objects from Worksheet: Objects2", log);
    }

    [Fact]
    public void ImportsLinksBetweenNamedNodes()
    {
        var model = new Model();
        var log = Execute(model, Workbook(
            Sheet("Objects", "ObjectType,Name,PositionX,PositionY", "Source,Arrivals,0,0", "Server,Drill,10,0", "Sink,Exit,20,0"),
            Sheet("Links", "LinkType,Name,FromNode,ToNode,Length,DisplayType",
                "Path,P1,Arrivals.Output,Drill.Input,12.5,Track",
                "Conveyor,C1,Drill.Output,Exit.Input,8,Line")));

        // A link is looked up by its object name, which is its begin node and end node joined by
        // "_". The P1 from the Name column is not that name.
        var path = (Link)Object(model, "Arrivals.Output_Drill.Input");
        Assert.Equal("Path", path.Type.Name);
        Assert.Same(Object(model, "Drill").Nodes.GetObjectNode("Input"), path.End);
        Assert.Equal("12.5", path.Properties.GetPropertyValue("Length"));
        Assert.Equal("Track", path.Properties.GetPropertyValue("DisplayType"));
        Assert.Equal("Line", Value(model, "Drill.Output_Exit.Input", "DisplayType"));
        // EndsWith is used because the log also holds the object sheet's message, and the link
        // count comes last.
        Assert.EndsWith("Loaded 2 Links", log);
    }

    [Fact]
    public void StopsWithAMessageBeforeImporting()
    {
        // With no model the add-in stops before any dialog opens, so this file is never created
        // and Execute's File.Exists check skips it.
        Assert.Equal("You must have an active model to run this add-in.", Execute(null, "never-opened.xlsx"));
        // A null workbook makes the timer click Cancel in the file dialog.
        Assert.Equal("Canceled by user.", Execute(new Model(), null));

        var model = new Model();
        // Neither sheet counts as an object or link sheet, so the only message is the refusal and
        // the model stays empty.
        Assert.Equal("Workbook contains no valid object or link worksheets.", Execute(model, Workbook(Sheet("Vertices", "X,Y", "1,2"), Sheet("Links"))));
        Assert.Empty(model.Facility.IntelligentObjects);
        // No progress window may be left open after an early stop.
        Assert.Empty(Application.OpenForms.OfType<StatusWindow>());
    }

    [Fact]
    public void ObjectSheetsAndCellsThatTheRulesSkip()
    {
        var model = new Model();
        var log = Execute(model, Workbook(
            Sheet("Objects NoType", "Name,PositionX,PositionY", "A,1,1"),
            Sheet("Objects NoPosition", "ObjectType,Name,PositionX", "Server,B,1"),
            Sheet("Objects Rules", "ObjectType,Name,PositionX,PositionY,StateLevel,TimeInSystem,Color",
                "Robot,R,1,1",
                "Server,S,1,1,Initial State,,red",
                "Sink,K,1,1,,7"),
            Sheet("Objects NoName", "ObjectType,PositionX,PositionY,SizeX", "Server,1,1,2"),
            Sheet("Objects Empty", "ObjectType,Name,PositionX,PositionY,PositionZ,NodeLabel,SizeX,StateLevelInitial",
                "Robot,R2,1,1,,,3",
                "Server,E,1,2,,,,5",
                "Server,,2,2,,,4",
                "Sink,NoX,,3")));

        // Each skip rule is checked on its own sheet. A skipped sheet, row or cell writes a
        // message and does not stop the import.
        Assert.Contains("Sheet Objects NoType does not list object types. Skipping...", log);
        Assert.Contains("Sheet Objects NoPosition does not assign node position. Skipping...", log);
        Assert.Contains("Object type Robot does not exist in the active model (Skipped)", log);
        Assert.Contains("Couldn't find: Color -- skipping", log);
        Assert.Contains("Loaded 2 objects from Worksheet: Objects Rules", log);
        Assert.Contains("Loaded 1 objects from Worksheet: Objects NoName", log);
        // Row 6 counts the title row and the header row: NoX is the fourth data row, so it is
        // sheet row 3 + 3.
        Assert.Contains("Object Sink in row 6 of sheet Objects Empty has no position (Skipped)", log);
        Assert.Contains("Loaded 2 objects from Worksheet: Objects Empty", log);
        // Nameless servers take the next default name. The NoName row sees one Server (S), so it
        // becomes Server2. E is created while two Servers exist and is then renamed. The
        // blank-name row then sees S, Server2 and E and becomes Server4. R2 and NoX are not
        // created.
        Assert.Equal(new[] { "S", "K", "Server2", "E", "Server4" }, model.Facility.IntelligentObjects.Select(o => o.ToString()));
        // Empty cells leave their properties as they are; Z defaults to 0.
        Assert.Equal("1,2,0", Value(model, "E", "Center"));
        // Empty NodeLabel and SizeX cells leave those properties at "".
        Assert.Equal("", Value(model, "E", "Nodes") + Value(model, "E", "SizeX"));
        Assert.Equal("5", Value(model, "E", "StateLevelInitial"));
        // "Initial State" goes to the State property itself; a read-only property keeps its value.
        Assert.Equal("Initial State", Value(model, "S", "StateLevel"));
        Assert.Equal("", Value(model, "S", "StateLevelInitial"));
        // TimeInSystem is read-only in the object library, so the 7 is dropped.
        Assert.Equal("", Value(model, "K", "TimeInSystem"));
    }

    [Fact]
    public void LinkRowsThatTheRulesSkipOrRefuse()
    {
        var model = new Model();
        var log = Execute(model, Workbook(
            Sheet("Objects", "ObjectType,Name,PositionX,PositionY", "Source,Arrivals,0,0", "Sink,Exit,9,0", "Server,Drill,5,0"),
            Sheet("Links", "LinkType,Name,FromNode,ToNode,Length,DisplayType",
                "Path,L1,Arrivals,Exit.Input,1,Line",
                "Path,L2,Ghost.Output,Exit.Input,1,Line",
                "Path,L3,Arrivals.Input,Exit.Input,1,Line",
                "Path,L4,Arrivals.Output,Exit.Input,far,Zigzag",
                "Path,L5,,Exit.Input,1,Line",
                "Path,L6,Exit.Input,,1,Line",
                "Path,L7,Drill.Output,Exit.Input,,")));

        // The text is cut at the first "Invalid" to drop the object sheet's messages. L1 has no
        // ".Label" part, L2 names no object, and L3 names a node a Source lacks. L5 and L6 have an
        // empty node. L4 and L7 are still created after their refused length and display type,
        // which gives the 2 links.
        Assert.Equal(string.Join(Environment.NewLine,
            "Invalid format in spreadsheet for FromNode, skipping link creation: Arrivals",
            "Object Ghost does not exist in model. Skipping link creation: Ghost.Output",
            "Arrivals does not have a \"Input\" node. Skipping...",
            "Failed to set link length to: far",
            "Failed to set link display type to: Zigzag",
            "Invalid format in spreadsheet for FromNode, skipping link creation: ",
            "Invalid format in spreadsheet for ToNode, skipping link creation: ",
            "Failed to set link length to: ",
            "Failed to set link display type to: ",
            "Loaded 2 Links"), log.Substring(log.IndexOf("Invalid")));
        // The refused "Zigzag" leaves the DisplayType default in place.
        Assert.Equal("Default", Value(model, "Arrivals.Output_Exit.Input", "DisplayType"));
        Assert.Equal(2, model.Facility.IntelligentObjects.OfType<Link>().Count());
    }

    [Fact]
    public void ExistingLinksAndElementNamesAreCountedNotCreated()
    {
        var model = new Model();
        // These are named Source1 and Sink1, the names the Links sheet refers to.
        model.Facility.IntelligentObjects.AddFacilityObject("Source");
        model.Facility.IntelligentObjects.AddFacilityObject("Sink");
        model.Elements.Add("Taken");
        string workbook = Workbook(Sheet("Links", "LinkType,Name,FromNode,ToNode,Length,DisplayType",
            "Path,P1,Source1.Output,Sink1.Input,5,Line",
            "Path,Taken,Sink1.Input,Source1.Output,5,Line"));

        Assert.Equal("Loaded 2 Links", Execute(model, workbook));
        // A second run over the same workbook reports the same count without adding a link. The
        // "Taken" row, whose name an element already holds, gets no link either.
        Assert.Equal("Loaded 2 Links", Execute(model, workbook));
        Assert.Equal(new[] { "Source1.Output_Sink1.Input" }, model.Facility.IntelligentObjects.OfType<Link>().Select(l => l.ToString()));
    }

    // Runs the add-in as the host does: answers its file dialog with the workbook (Cancel where it
    // is null), closes every message box, and returns their texts.
    static string Execute(Model model, string workbook)
    {
        var messages = new List<string>();
        var handled = new HashSet<Form>();
        var timer = new Timer { Interval = 50 };
        timer.Tick += (sender, e) =>
        {
            // handled.Add is false for a form already answered, so each dialog is answered once.
            // Other forms, such as the progress window, are taken out again, and later ticks look
            // at them anew.
            foreach (var form in Application.OpenForms.Cast<Form>().Where(handled.Add).ToList())
            {
                if (form.Text == "Open")
                {
                    if (workbook != null)
                        Controls(form).First(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = workbook;
                    Controls(form).OfType<Button>().First(b => b.Text == (workbook == null ? "Cancel" : "Open")).PerformClick();
                }
                else if (form.GetType().Name == "MessageBoxForm")
                {
                    // The message text is read from the message box form's private msgbox_text
                    // field by reflection, then its first button closes it.
                    messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                    Controls(form).OfType<Button>().First().PerformClick();
                }
                else
                    handled.Remove(form);
            }
        };
        // The WinForms timer ticks through the message loop that each modal dialog runs, so it can
        // act while Execute is still blocked.
        timer.Start();
        try
        {
            new ImportObjectsAndLinksFromSpreadsheetAddIn.ImportObjectsAndLinksFromSpreadsheetAddIn().Execute(new DesignContext { ActiveModel = model });
        }
        finally
        {
            // Disposing in finally keeps a failed run's timer from answering a later test's
            // dialogs.
            timer.Dispose();
        }
        // The add-in must have closed the workbook: a file that Excel still holds can't be opened alone.
        if (File.Exists(workbook))
            File.Open(workbook, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
        // The texts are joined with NewLine, the same joining that the multi-line assertion in
        // LinkRowsThatTheRulesSkipOrRefuse builds.
        return string.Join(Environment.NewLine, messages);
    }

    static IEnumerable<Control> Controls(Control parent)
    {
        // Flattens the control tree depth first, with each control before its children, so nested
        // buttons and combo boxes are found.
        return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Controls(c)));
    }

    static IIntelligentObject Object(Model model, string name)
    {
        IIntelligentObject obj;
        // The name is passed as the failure message, so a missing object is named in the test
        // output.
        Assert.True(model.Facility.IntelligentObjects.TryGetValue(name, out obj), name);
        return obj;
    }

    static string Value(Model model, string name, string property)
    {
        return Object(model, name).Properties.GetPropertyValue(property);
    }

    // A sheet: a title in row 1, the comma-separated headers in row 2 and rows from row 3; a cell
    // that parses as a number is written as one, and an empty cell is left empty.
    static Tuple<string, string[]> Sheet(string name, params string[] rows)
    {
        return Tuple.Create(name, rows);
    }

    static string Workbook(params Tuple<string, string[]>[] sheets)
    {
        // A Guid file name keeps every workbook apart within the temp folder.
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
        using (var workbook = new XLWorkbook())
        {
            foreach (var sheet in sheets)
            {
                var worksheet = workbook.Worksheets.Add(sheet.Item1);
                // Row 1 holds only the sheet's name as a title.
                worksheet.Cell(1, 1).Value = sheet.Item1;
                for (int r = 0; r < sheet.Item2.Length; r++)
                {
                    var cells = sheet.Item2[r].Split(',');
                    for (int c = 0; c < cells.Length; c++)
                        if (cells[c] != "")
                            worksheet.Cell(r + 2, c + 1).Value = double.TryParse(cells[c], out double number) ? (object)number : cells[c];
                }
            }
            workbook.SaveAs(path);
        }
        return path;
    }
}
