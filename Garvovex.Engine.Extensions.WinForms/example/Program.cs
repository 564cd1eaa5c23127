// Example for Garvovex.Engine.Extensions.WinForms (011): a form whose list, label and chart are bound
// to a bar chart of an app in the SelneTro SDK stand-in. It writes the app, shows the form, selects a
// country off the UI thread, prints what the bound controls then show, and closes the form.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Garvovex.Engine;
using Garvovex.Engine.Extensions.WinForms;

static class Program
{
    [STAThread]
    static void Main()
    {
        var folder = Path.Combine(Path.GetTempPath(), "winforms-example-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        Environment.SetEnvironmentVariable("SELNETRO_ENGINE_DATA", folder);
        File.WriteAllText(Path.Combine(folder, "sales.json"), @"{""id"":""sales"",""name"":""Sales"",
            ""rows"":[{""Country"":""France"",""Sales"":12},{""Country"":""Spain"",""Sales"":7},{""Country"":""Italy"",""Sales"":9}],
            ""objects"":[{""qInfo"":{""qId"":""bar"",""qType"":""barchart""},""qHyperCubeDef"":{
                ""qDimensions"":[{""qDef"":{""qFieldDefs"":[""Country""]}}],""qMeasures"":[{""qDef"":{""qDef"":""Sum(Sales)""}}]}}]}");

        var location = Location.FromUri(new Uri("https://localhost"));
        location.AsDirectConnection("EXAMPLE", "user");
        var app = location.Hub().OpenApp("sales");
        var bar = app.GetGenericObject("bar");
        var pager = bar.GetAllHyperCubePagers().First();
        pager.CurrentPages = new[] { new NxPage { Width = 2, Height = 10 } };

        var list = new ListBox { Dock = DockStyle.Left };
        var total = new Label { Dock = DockStyle.Top };
        var chart = new Chart { Dock = DockStyle.Fill };
        var form = new Form { Text = "Garvovex.Engine.Extensions.WinForms example", Controls = { chart, total, list } };
        form.Shown += async (sender, e) =>
        {
            // The list reloads (through BindingSource.DataBind) and the label is set again whenever the chart's data changes.
            list.DataBind(bar, b => pager.GetData(pager.CurrentPages).SelectMany(p => p.Matrix)
                .Decorate(row => Console.WriteLine("  list loads " + row[0].Text))
                .Select(row => row[0].Text + ": " + row[1].Text).ToList());
            total.DataBind(bar, (label, source) => label.Text = "Total " + app.Evaluate("Sum(Sales)"));
            // A click on a bar selects its country (Mono's Chart has no HitTest, so no click is made here).
            chart.SelectBind(bar);

            await Task.Delay(100);
            Console.WriteLine("shown: list [" + string.Join(", ", list.Items.Cast<object>()) + "], " + total.Text);
            var page = pager.GetData(pager.CurrentPages).First();
            Console.WriteLine("page area holds cell (1,2): " + page.Area.Contains(new Point { x = 1, y = 2 }) + ", cell (2,0): " + page.Area.Contains(new Point { x = 2, y = 0 }));

            await Task.Run(() =>
            {
                bar.SelectHyperCubeValues("/qHyperCubeDef", 0, new[] { 0 }, false);
                total.Do(label => Console.WriteLine("label, from a worker thread: " + label.Text));
                return form.DoAsync(async f =>
                {
                    await Task.Delay(100);
                    Console.WriteLine("after selecting: list [" + string.Join(", ", list.Items.Cast<object>()) + "], " + total.Text);
                    f.Close();
                });
            });
        };
        Application.Run(form);
        Directory.Delete(folder, true);
        Console.WriteLine("form closed");
    }
}
