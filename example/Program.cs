// Example host: does the host program's part for the add-in and no more. It makes a model of the
// host's stand-in (stubs/SimioAPI), lists the add-in on a button, runs it on a click, and then
// writes what the model holds to standard output.
using System;
using System.Linq;
using System.Windows.Forms;
using SimioAPI;
using SimioAPI.Extensions;

static class Program
{
    [STAThread]
    static void Main()
    {
        var context = new DesignContext { ActiveModel = new Model() };
        IDesignAddIn addIn = new ImportObjectsAndLinksFromSpreadsheetAddIn.ImportObjectsAndLinksFromSpreadsheetAddIn();

        var button = new Button { Text = addIn.Name, Image = addIn.Icon, TextImageRelation = TextImageRelation.ImageBeforeText, AutoSize = true };
        button.Click += (sender, e) =>
        {
            addIn.Execute(context);
            PrintModel(context.ActiveModel);
        };
        var form = new Form { Text = "Example host", AutoSize = true };
        new ToolTip().SetToolTip(button, addIn.Description);
        form.Controls.Add(button);
        Application.Run(form);
    }

    static void PrintModel(Model model)
    {
        Console.WriteLine("Model:");
        foreach (var obj in model.Facility.IntelligentObjects)
        {
            if (obj is Link link)
                Console.WriteLine("  {0} {1}: {2} -> {3}, Length={4}, DisplayType={5}", obj.Type.Name, obj, link.Begin, link.End,
                    obj.Properties.GetPropertyValue("Length"), obj.Properties.GetPropertyValue("DisplayType"));
            else
                Console.WriteLine("  {0} {1}: {2}", obj.Type.Name, obj,
                    string.Join(", ", obj.Properties.Where(p => p.Value != "").Select(p => p.Name + "=" + p.Value)));
        }
        Console.Out.Flush();
    }
}
