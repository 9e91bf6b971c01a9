// Stand-in for the chart renderer System.Web.DataVisualization (not served, Mono lacks it), written for Electroid.
// Only what System.Web.Helpers.Chart calls, with the signatures it was compiled against. Draws the bound data with
// System.Drawing: titles, legend, a slice per point (Pie, Doughnut), a column per point (Column, Bar) or a Line.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using System.Xml;
using System.Xml.Linq;

namespace System.Web.UI.DataVisualization.Charting
{
    // Helpers parses these by name (ignoring case); only RenderType and SerializationContents values are passed as numbers.
    public enum ChartImageFormat { Png, Jpeg, Gif, Bmp, Tiff }
    public enum PointSortOrder { Ascending, Descending }
    /// <summary>
    /// Only five chart types exist in this stub, numbered differently from the library's larger
    /// enum, so names of other library types such as Spline or Area fail to parse.
    /// </summary>
    public enum SeriesChartType { Line, Bar, Column, Pie, Doughnut }
    public enum RenderType { ImageTag = 0, ImageMap = 1, BinaryStreaming = 2 }
    [Flags] public enum SerializationContents { Default = 1, Data = 2, Appearance = 4, All = 7 }

    public abstract class ChartElement : IDisposable { public void Dispose() { } }
    public abstract class ChartNamedElement : ChartElement { public string Name { get; set; } }
    public class DataPointCustomProperties : ChartNamedElement { public string AxisLabel { get; set; } }

    public class Axis
    {
        internal Axis() { }
        public string Title { get; set; }
        public double Minimum { get; set; } = double.NaN; public double Maximum { get; set; } = double.NaN;
    }
    public class ChartArea : ChartNamedElement
    {
        public ChartArea(string name) { Name = name; }
        public Axis AxisX { get; } = new Axis(); public Axis AxisY { get; } = new Axis();
    }
    public class Legend : ChartNamedElement { public string Title { get; set; } }
    public class Title : ChartNamedElement { public string Text { get; set; } }

    public class Series : DataPointCustomProperties
    {
        /// <summary>
        /// ChartArea, Legend and MarkerStep are stored but never read when drawing: all non-pie
        /// series share one plot scaled by the first chart area's Y axis, whereas the library
        /// places each series in the area and legend it names.
        /// </summary>
        public string ChartArea { get; set; }
        public SeriesChartType ChartType { get; set; } = SeriesChartType.Column;
        public string Legend { get; set; }
        public int MarkerStep { get; set; } = 1;
        public DataPointCollection Points { get; } = new DataPointCollection();
        internal bool IsPie => ChartType == SeriesChartType.Pie || ChartType == SeriesChartType.Doughnut;
    }

    public class DataPointCollection
    {
        internal readonly List<string> Labels = new List<string>();
        internal readonly List<double> Values = new List<double>();
        internal DataPointCollection() { }

        // One point per Y value; only the first Y source is drawn. Without X values the points are numbered 1, 2, ...
        public void DataBindXY(IEnumerable xValue, params IEnumerable[] yValues)
        {
            if (yValues == null || yValues.Length == 0) throw new ArgumentNullException(nameof(yValues));
            DataBindXY(xValue, null, yValues[0], null);
        }

        // A field names a property of each item (the first of a comma list for Y); an item without it
        // (a plain string or number) stands for itself.
        public void DataBindXY(IEnumerable xValue, string xField, IEnumerable yValue, string yFields)
        {
            if (yValue == null) throw new ArgumentNullException(nameof(yValue));
            var xs = xValue?.Cast<object>().ToList();
            Labels.Clear(); Values.Clear();
            foreach (object y in yValue)
            {
                int i = Values.Count;
                object x = xs != null && i < xs.Count ? Field.Get(xs[i], xField) : i + 1;
                Labels.Add(Convert.ToString(x, CultureInfo.InvariantCulture) ?? "");
                object v = Field.Get(y, yFields);
                Values.Add(v == null || v is DBNull ? 0 : Convert.ToDouble(v, CultureInfo.InvariantCulture));
            }
        }
    }

    static class Field
    {
        internal static object Get(object item, string field)
        {
            if (item == null || string.IsNullOrEmpty(field)) return item;
            var p = TypeDescriptor.GetProperties(item).Find(field.Split(',')[0].Trim(), true);
            return p == null ? item : p.GetValue(item);
        }
        internal static bool IsNumber(Type t)
        {
            var c = Type.GetTypeCode(Nullable.GetUnderlyingType(t) ?? t);
            return c >= TypeCode.SByte && c <= TypeCode.Decimal;
        }
    }

    public class ChartAreaCollection : Collection<ChartArea> { internal ChartAreaCollection() { } }
    public class LegendCollection : Collection<Legend> { internal LegendCollection() { } }
    public class SeriesCollection : Collection<Series> { internal SeriesCollection() { } }
    public class TitleCollection : Collection<Title> { internal TitleCollection() { } }

    public class ChartSerializer
    {
        internal ChartSerializer() { }
        public SerializationContents Content { get; set; } = SerializationContents.Default;
        public string SerializableContent { get; set; } = "";
        public bool IsTemplateMode { get; set; }
        public bool IsResetWhenLoading { get; set; } = true;
        // Themes hold only styling, which is not rendered: the XML is read (bad XML still fails) and set aside.
        public void Load(XmlReader reader) { XDocument.Load(reader); }
    }

    public class Chart : WebControl
    {
        static readonly Color[] Palette = { Color.SteelBlue, Color.DarkOrange, Color.SeaGreen, Color.Firebrick,
            Color.MediumPurple, Color.Goldenrod, Color.Teal, Color.HotPink, Color.SlateGray, Color.YellowGreen };

        public ChartAreaCollection ChartAreas { get; } = new ChartAreaCollection();
        public LegendCollection Legends { get; } = new LegendCollection();
        public SeriesCollection Series { get; } = new SeriesCollection();
        public TitleCollection Titles { get; } = new TitleCollection();
        public ChartSerializer Serializer { get; } = new ChartSerializer();
        /// <summary>
        /// RenderType is stored but never read; images come only from SaveImage, whereas the
        /// library's control uses this value to choose how the chart is emitted into the page.
        /// </summary>
        public RenderType RenderType { get; set; }

        // A Column series per numeric property of the items, X from xField (numbered when empty).
        public void DataBindTable(IEnumerable dataSource, string xField)
        {
            var rows = dataSource.Cast<object>().ToList();
            if (rows.Count == 0) return;
            foreach (PropertyDescriptor p in TypeDescriptor.GetProperties(rows[0]))
            {
                if (p.Name == xField || !Field.IsNumber(p.PropertyType)) continue;
                var s = new Series { Name = p.Name };
                s.Points.DataBindXY(string.IsNullOrEmpty(xField) ? null : rows, xField, rows, p.Name);
                Series.Add(s);
            }
        }

        // A Column series per distinct value of the group field, in the given order of those values; otherFields are not drawn.
        public void DataBindCrossTable(IEnumerable dataSource, string seriesGroupByField, string xField, string yFields,
            string otherFields, PointSortOrder sortingOrder)
        {
            var groups = dataSource.Cast<object>()
                .GroupBy(r => Convert.ToString(Field.Get(r, seriesGroupByField), CultureInfo.InvariantCulture) ?? "");
            groups = sortingOrder == PointSortOrder.Ascending ? groups.OrderBy(g => g.Key, StringComparer.Ordinal)
                                                              : groups.OrderByDescending(g => g.Key, StringComparer.Ordinal);
            foreach (var g in groups)
            {
                var s = new Series { Name = g.Key };
                s.Points.DataBindXY(string.IsNullOrEmpty(xField) ? null : g.ToList(), xField, g.ToList(), yFields);
                Series.Add(s);
            }
        }

        public void SaveImage(string imageFileName, ChartImageFormat format)
        {
            using (var f = File.Create(imageFileName)) SaveImage(f, format);
        }

        public void SaveImage(Stream imageStream, ChartImageFormat format)
        {
            var codec = format == ChartImageFormat.Jpeg ? ImageFormat.Jpeg : format == ChartImageFormat.Gif ? ImageFormat.Gif
                : format == ChartImageFormat.Bmp ? ImageFormat.Bmp : format == ChartImageFormat.Tiff ? ImageFormat.Tiff : ImageFormat.Png;
            using (var bmp = Render()) bmp.Save(imageStream, codec);
        }

        /// <summary>
        /// Writes only size, titles, series names and types, and point labels and values, not the
        /// library's full serialized chart state; axes, legends and styling are left out.
        /// </summary>
        public void SaveXml(string name)
        {
            new XDocument(new XElement("Chart", new XAttribute("Width", Pixels(Width)), new XAttribute("Height", Pixels(Height)),
                Titles.Select(t => new XElement("Title", new XAttribute("Text", t.Text ?? ""))),
                Series.Select(s => new XElement("Series", new XAttribute("Name", s.Name ?? ""), new XAttribute("ChartType", s.ChartType),
                    s.Points.Values.Select((v, i) => new XElement("DataPoint", new XAttribute("X", s.Points.Labels[i]), new XAttribute("Y", v)))))))
                .Save(name);
        }

        static int Pixels(Unit u) => u.IsEmpty || u.Value < 1 ? 300 : (int)u.Value;

        Bitmap Render()
        {
            int w = Pixels(Width), h = Pixels(Height);
            var bmp = new Bitmap(w, h);
            using (var g = Graphics.FromImage(bmp))
            using (var font = new Font(FontFamily.GenericSansSerif, 9f))
            using (var bold = new Font(FontFamily.GenericSansSerif, 13f, FontStyle.Bold))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.Clear(Color.White);
                float top = 6;
                foreach (var t in Titles)
                {
                    var size = g.MeasureString(t.Text ?? "", bold);
                    g.DrawString(t.Text ?? "", bold, Brushes.Black, (w - size.Width) / 2, top);
                    top += size.Height + 4;
                }
                var plot = new RectangleF(10, top + 6, w - 20, h - top - 16);
                // Only the first legend's title is used, and each pie then takes an equal panel
                // beside one shared panel for the other series, instead of the library's layout by
                // chart area.
                if (Legends.Count > 0) plot.Width -= DrawLegend(g, font, plot);
                var pies = Series.Where(s => s.IsPie).ToList();
                var rest = Series.Where(s => !s.IsPie).ToList();
                float part = plot.Width / Math.Max(1, pies.Count + (rest.Count > 0 ? 1 : 0));
                for (int i = 0; i < pies.Count; i++)
                    DrawPie(g, font, pies[i], new RectangleF(plot.X + i * part, plot.Y, part, plot.Height));
                if (rest.Count > 0)
                    DrawColumns(g, font, rest, new RectangleF(plot.X + pies.Count * part, plot.Y, part, plot.Height));
            }
            return bmp;
        }

        // Legend at the right: each point of a pie, each other series by name. Returns the width taken.
        float DrawLegend(Graphics g, Font font, RectangleF plot)
        {
            var items = new List<KeyValuePair<string, Color>>();
            int k = 0;
            foreach (var s in Series)
                if (s.IsPie) items.AddRange(s.Points.Labels.Select((l, i) => new KeyValuePair<string, Color>(l, Palette[i % Palette.Length])));
                else items.Add(new KeyValuePair<string, Color>(s.Name ?? "", Palette[k++ % Palette.Length]));
            string head = Legends[0].Title ?? "";
            float lw = Math.Min(plot.Width / 3, items.Select(i => i.Key).Concat(new[] { head })
                .Max(text => g.MeasureString(text, font).Width) + 30);
            float x = plot.Right - lw + 8, y = plot.Y;
            if (head != "") { g.DrawString(head, font, Brushes.Black, new RectangleF(x, y, lw - 8, 16)); y += 18; }
            foreach (var it in items)
            {
                using (var b = new SolidBrush(it.Value)) g.FillRectangle(b, x, y + 3, 10, 10);
                g.DrawString(it.Key, font, Brushes.Black, new RectangleF(x + 14, y, lw - 22, 16));
                y += 16;
            }
            return lw;
        }

        /// <summary>
        /// Doughnut series are drawn here as full pies, without the hole the library draws.
        /// </summary>
        static void DrawPie(Graphics g, Font font, Series s, RectangleF r)
        {
            var v = s.Points.Values;
            double total = v.Where(x => x > 0).Sum();
            float d = Math.Min(r.Width, r.Height) - 20;
            if (d < 10) return;
            var box = new RectangleF(r.X + (r.Width - d) / 2, r.Y + (r.Height - d) / 2, d, d);
            g.DrawEllipse(Pens.Gray, box);
            float start = -90;
            for (int i = 0; i < v.Count && total > 0; i++)
            {
                if (v[i] <= 0) continue;
                float sweep = (float)(v[i] / total * 360);
                using (var b = new SolidBrush(Palette[i % Palette.Length])) g.FillPie(b, box.X, box.Y, d, d, start, sweep);
                g.DrawPie(Pens.White, box.X, box.Y, d, d, start, sweep);
                double a = (start + sweep / 2) * Math.PI / 180;
                var size = g.MeasureString(s.Points.Labels[i], font);
                g.DrawString(s.Points.Labels[i], font, Brushes.Black, box.X + d / 2 + (float)Math.Cos(a) * d / 3 - size.Width / 2,
                    box.Y + d / 2 + (float)Math.Sin(a) * d / 3 - size.Height / 2);
                start += sweep;
            }
        }

        void DrawColumns(Graphics g, Font font, List<Series> list, RectangleF r)
        {
            var area = ChartAreas.Count > 0 ? ChartAreas[0] : null;
            var all = list.SelectMany(s => s.Points.Values).DefaultIfEmpty(0).ToList();
            // AxisX Minimum and Maximum are never read, so only the Y range can be fixed, unlike
            // the library, which honours both.
            double min = area != null && !double.IsNaN(area.AxisY.Minimum) ? area.AxisY.Minimum : Math.Min(0, all.Min());
            double max = area != null && !double.IsNaN(area.AxisY.Maximum) ? area.AxisY.Maximum : Math.Max(0, all.Max());
            if (max <= min) max = min + 1;
            var plot = new RectangleF(r.X + 50, r.Y + 18, r.Width - 60, r.Height - 56);
            Func<double, float> Y = val => plot.Bottom - (float)((Math.Max(min, Math.Min(max, val)) - min) / (max - min)) * plot.Height;
            using (var center = new StringFormat { Alignment = StringAlignment.Center })
            {
                for (int t = 0; t <= 5; t++)
                {
                    double val = min + (max - min) * t / 5;
                    string text = val.ToString("0.##", CultureInfo.InvariantCulture);
                    var size = g.MeasureString(text, font);
                    g.DrawLine(Pens.Gainsboro, plot.Left, Y(val), plot.Right, Y(val));
                    g.DrawString(text, font, Brushes.Black, plot.Left - size.Width - 3, Y(val) - size.Height / 2);
                }
                g.DrawLine(Pens.Black, plot.Left, plot.Top, plot.Left, plot.Bottom);
                g.DrawLine(Pens.Black, plot.Left, Y(0), plot.Right, Y(0));
                if (area?.AxisY.Title != null) g.DrawString(area.AxisY.Title, font, Brushes.Black, r.X, r.Y);
                if (area?.AxisX.Title != null) g.DrawString(area.AxisX.Title, font, Brushes.Black, new RectangleF(plot.Left, plot.Bottom + 20, plot.Width, 16), center);
                int n = list.Max(s => s.Points.Values.Count);
                if (n == 0) return;
                float slot = plot.Width / n, bw = slot * 0.7f / list.Count;
                var labels = list.First(s => s.Points.Values.Count == n).Points.Labels;
                for (int i = 0; i < n; i++)
                    g.DrawString(labels[i], font, Brushes.Black, new RectangleF(plot.Left + i * slot, plot.Bottom + 3, slot, 16), center);
                for (int k = 0; k < list.Count; k++)
                {
                    var v = list[k].Points.Values;
                    var color = Palette[k % Palette.Length];
                    // Bar series fall through to vertical columns here, whereas the library draws
                    // Bar horizontally.
                    if (list[k].ChartType == SeriesChartType.Line)
                    {
                        using (var pen = new Pen(color, 2))
                            if (v.Count > 1) g.DrawLines(pen, v.Select((val, i) => new PointF(plot.Left + (i + 0.5f) * slot, Y(val))).ToArray());
                        continue;
                    }
                    for (int i = 0; i < v.Count; i++)
                    {
                        float x = plot.Left + i * slot + slot * 0.15f + k * bw, y0 = Y(0), y1 = Y(v[i]);
                        using (var b = new SolidBrush(color)) g.FillRectangle(b, x, Math.Min(y0, y1), bw, Math.Abs(y1 - y0));
                        g.DrawString(v[i].ToString("0.##", CultureInfo.InvariantCulture), font, Brushes.Black,
                            new RectangleF(x - 10, Math.Min(y0, y1) - 15, bw + 20, 15), center);
                    }
                }
            }
        }
    }
}
