// The Phone's reading of the screen: the activity or Forms page, its views and elements, any dialog, and what each target does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Views;
using Android.Widget;
using AndroidHost;
using Infragistics.XamarinForms.Controls.Grids;
using Xamarin.Forms.Platform.Android;
using XF = Xamarin.Forms;

namespace AldeTro.Phone
{
	/// <summary>
	/// Something on screen the user can act on: found by id name, text or row number.
	/// </summary>
	public sealed class Target
	{
		public string Id;
		public string Text;
		/// <summary>
		/// The other texts of a list row, or the text in an edit field, which name it too.
		/// </summary>
		public string[] Parts = new string[0];
		public int Row = -1;
		/// <summary>
		/// The list row whose view holds this target (a button in a row), or -1.
		/// </summary>
		public int InRow = -1;
		public Action Tap;
		public Action Hold;
		public Action<string> Type;
	}

	/// <summary>
	/// The screen as text, with its targets. Built on the UI thread, since reading list rows
	/// runs the app's adapters.
	/// </summary>
	public sealed class ScreenModel
	{
		readonly StringBuilder Text = new StringBuilder();
		public readonly List<Target> Targets = new List<Target>();
		int Rows;

		/// <summary>
		/// The title of the dialog being read, which names an entry of it that has no label.
		/// </summary>
		string DialogTitle;

		/// <summary>
		/// The open dialog on top, if any; while it is open only its targets can be used.
		/// </summary>
		public Dialog Dialog { get; private set; }

		public override string ToString() => Text.ToString();

		void Line(int depth, string text) => Text.Append(' ', depth * 2).AppendLine(text);

		static string Quote(string s) => "\"" + (s ?? "").Replace("\n", "\\n") + "\"";

		/// <summary>
		/// Reads the whole screen.
		/// </summary>
		public static ScreenModel Read()
		{
			var model = new ScreenModel();
			var top = ActivityManager.Top;
			if (top == null)
			{
				model.Line(0, "== Home screen ==");
				var label = AppHost.LauncherActivity.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().FirstOrDefault()?.Label ?? "App";
				model.Line(1, "App icon " + Quote(label));
				model.Targets.Add(new Target { Text = label, Tap = AppHost.Launch });
			}
			else
			{
				model.ReadActivity(top);
			}
			var dialogs = Screen.Dialogs;
			if (dialogs.Count > 0)
			{
				model.Dialog = dialogs[dialogs.Count - 1];
				model.Targets.Clear();
				model.Rows = 0;
				foreach (var dialog in dialogs)
					model.ReadDialog(dialog, dialog == model.Dialog);
			}
			return model;
		}

		#region Activities

		void ReadActivity(Activity activity)
		{
			var page = FormsHost.RootPage(activity);
			if (page != null)
			{
				ReadPage(activity, page);
				return;
			}
			Line(0, "== " + activity.GetType().Name + " " + Quote(activity.Title) + " ==");
			if (activity.ContentView != null)
				ReadView(activity.ContentView, 1, true);
		}

		void ReadView(View view, int depth, bool targets)
		{
			if (view.Visibility != ViewStates.Visible)
				return;
			var id = view.Id != 0 ? AppResources.IdName(view.Id) : null;
			var name = id != null ? id + " " : "";
			switch (view)
			{
				case ListView list:
					ReadList(list, depth, targets);
					return;
				case TabHost tabs:
					ReadTabs(tabs, depth, targets);
					return;
				case EditText edit:
					Line(depth, name + "EditText " + Quote(edit.IsPassword ? new string('*', edit.Text.Length) : edit.Text) + (edit.Text.Length == 0 && edit.Hint != null ? " (hint " + Quote(edit.Hint) + ")" : "") + Disabled(view));
					if (targets)
						Targets.Add(new Target { Id = id, Text = edit.Hint ?? PreviousLabel(view) ?? DialogTitle, Parts = new[] { edit.Text }, Tap = () => edit.PerformClick(), Type = t => edit.Text = t });
					return;
				case CheckBox check:
					Line(depth, name + "CheckBox [" + (check.Checked ? "x" : " ") + "] " + Quote(check.Text) + Disabled(view));
					if (targets)
						Targets.Add(new Target { Id = id, Text = check.Text, Tap = () => check.PerformClick() });
					return;
				case TextView text:
					if (text.Text.Length == 0 && !(view is Button))
						return;
					Line(depth, name + (view is Button ? "Button " : "TextView ") + Quote(text.IsPassword ? new string('*', text.Text.Length) : text.Text) + Disabled(view));
					if (targets)
						Targets.Add(new Target { Id = id, Text = text.Text, Tap = () => text.PerformClick() });
					return;
				case CalendarView calendar:
					Line(depth, name + "CalendarView " + calendar.SelectedDay.ToString("yyyy-MM-dd"));
					if (targets)
						Targets.Add(new Target { Id = id, Type = t => calendar.SelectDay(DateTime.Parse(t)) });
					return;
				case SeekBar seek:
					var label = id ?? PreviousLabel(view);
					Line(depth, (label != null ? label + " " : "") + "SeekBar " + seek.Progress + "/" + seek.Max);
					if (targets)
						Targets.Add(new Target { Id = id, Text = label, Type = t => seek.SetProgress(int.Parse(t), true) });
					return;
				case SurfaceView _:
					Line(depth, name + "SurfaceView (camera preview)");
					return;
				case ImageView image:
					if (image is ImageButton || (id != null && view.HasClickHandler))
					{
						var drawable = AppResources.DrawableName(image.ImageResource);
						Line(depth, name + image.GetType().Name + (drawable != null ? " (" + drawable + ")" : "") + Disabled(view));
						if (targets)
							Targets.Add(new Target { Id = id, Text = drawable, Tap = () => image.PerformClick() });
					}
					return;
			}
			foreach (var child in view.ChildViews.ToList())
				ReadView(child, depth, targets);
		}

		static string Disabled(View view) => view.Enabled ? "" : " (disabled)";

		/// <summary>
		/// The text or description of the view before this one in its parent, which labels it.
		/// </summary>
		static string PreviousLabel(View view)
		{
			var siblings = view.ParentGroup?.Children;
			var index = siblings?.IndexOf(view) ?? -1;
			if (index <= 0)
				return null;
			var before = siblings[index - 1] as TextView;
			return before?.ContentDescription ?? before?.Text;
		}

		void ReadList(ListView list, int depth, bool targets)
		{
			var id = list.Id != 0 ? AppResources.IdName(list.Id) : null;
			Line(depth, (id != null ? id + " " : "") + "ListView");
			var adapter = list.Adapter;
			if (adapter == null)
				return;
			for (var position = 0; position < adapter.Count; position++)
			{
				// Every row the adapter holds is built and read, each with no view to reuse,
				// unlike a real Android ListView, which asks GetView only for the rows on screen
				// and passes recycled views back in. The Phone therefore lists, and can tap, rows
				// that a user would first have to scroll to.
				var row = adapter.GetView(position, null, list);
				var text = RowText(row);
				var enabled = adapter.IsEnabled(position);
				if (!enabled && row is TextView)
				{
					Line(depth + 1, "-- " + text + " --");
					continue;
				}
				var n = Rows++;
				Line(depth + 1, "#" + n + " " + text + (enabled ? "" : " (disabled)"));
				if (!targets)
					continue;
				var p = position;
				var itemId = adapter.GetItemId(position);
				var parts = text.Split(new[] { " | " }, StringSplitOptions.None);
				Targets.Add(new Target
				{
					Row = n,
					Text = parts[0],
					Parts = parts,
					Tap = () => { if (adapter.IsEnabled(p)) list.RaiseItemClick(row, p, itemId); },
					Hold = () => { if (adapter.IsEnabled(p)) list.RaiseItemLongClick(row, p, itemId); }
				});
			}
		}

		/// <summary>
		/// The texts, check marks and images of a row, joined, and whether its text is red.
		/// </summary>
		static string RowText(View row)
		{
			var parts = new List<string>();
			var images = new List<string>();
			var red = false;
			void Walk(View v)
			{
				if (v == null || v.Visibility != ViewStates.Visible)
					return;
				switch (v)
				{
					case CheckBox check:
						parts.Add("[" + (check.Checked ? "x" : " ") + "]" + (check.Text.Length > 0 ? " " + check.Text : ""));
						return;
					case TextView text:
						if (text.Text.Length > 0)
						{
							parts.Add(text.Text.Replace("\n", " / "));
							red |= text.TextColor == Android.Graphics.Color.Red;
						}
						return;
					case ImageView image:
						var name = image.ImageBitmap != null ? "image" : AppResources.DrawableName(image.ImageResource);
						if (name != null)
							images.Add("(" + name + ")");
						return;
				}
				foreach (var child in v.ChildViews)
					Walk(child);
			}
			Walk(row);
			if (red)
				images.Add("(in red)");
			return string.Join(" | ", parts) + (images.Count > 0 ? " " + string.Join(" ", images) : "");
		}

		void ReadTabs(TabHost tabs, int depth, bool targets)
		{
			var labels = new List<string>();
			for (var i = 0; i < tabs.Tabs.Count; i++)
			{
				var tab = tabs.Tabs[i];
				labels.Add(i == tabs.CurrentTab ? "[" + tab.Label + "]" : tab.Label);
				var index = i;
				if (targets)
					Targets.Add(new Target { Id = tab.Tag, Text = tab.Label, Tap = () => tabs.SelectTab(index) });
			}
			Line(depth, "Tabs: " + string.Join(" | ", labels));
			var current = tabs.CurrentTab >= 0 ? tabs.Tabs[tabs.CurrentTab].Activity : null;
			if (current == null)
				return;
			var page = FormsHost.RootPage(current);
			if (page != null)
				ReadElement(FormsHost.CurrentPage(page), depth + 1, null);
			else if (current.ContentView != null)
				ReadView(current.ContentView, depth + 1, targets);
		}

		#endregion

		#region Dialogs

		void ReadDialog(Dialog dialog, bool top)
		{
			Line(0, "-- Dialog" + (dialog.TitleText != null ? " " + Quote(dialog.TitleText) : "") + " --");
			var alert = dialog as AlertDialog;
			if (alert == null)
				return;
			if (!string.IsNullOrEmpty(alert.MessageText))
				Line(1, alert.MessageText.Replace("\n", "\n  "));
			if (alert is ProgressDialog progress)
				Line(1, progress.Style == ProgressDialogStyle.Horizontal ? "Progress " + progress.Progress + "%" : "(working)");
			if (alert.CustomView != null)
			{
				DialogTitle = dialog.TitleText;
				ReadView(alert.CustomView, 1, top);
				DialogTitle = null;
			}
			if (alert.Items != null)
			{
				for (var i = 0; i < alert.Items.Length; i++)
				{
					var mark = alert.CheckedItems != null ? (alert.CheckedItems[i] ? "[x] " : "[ ] ") : alert.SingleChoice ? (alert.CheckedItem == i ? "(o) " : "( ) ") : "";
					Line(1, "* " + mark + alert.Items[i]);
					var which = i;
					if (top)
						Targets.Add(new Target { Text = alert.Items[i], Tap = () => alert.PickItem(which) });
				}
			}
			if (alert.Buttons.Count > 0)
				Line(1, string.Join(" ", alert.Buttons.Select(b => "[" + b.Text + "]")));
			if (top)
				foreach (var button in alert.Buttons)
				{
					var b = button;
					Targets.Add(new Target { Text = b.Text, Tap = () => alert.PressButton(b) });
				}
		}

		#endregion

		#region Forms

		void ReadPage(Activity activity, XF.Page root)
		{
			var page = FormsHost.CurrentPage(root);
			Line(0, "== " + page.GetType().Name + " " + Quote(page.Title ?? activity.Title) + " ==");
			for (var p = (XF.Element)page; p != null; p = p.Parent)
				if (p is XF.TabbedPage tabbed)
				{
					var labels = new List<string>();
					foreach (var child in tabbed.Children)
					{
						labels.Add(child == tabbed.CurrentPage ? "[" + child.Title + "]" : child.Title);
						var tab = child;
						Targets.Add(new Target { Text = child.Title, Tap = () => tabbed.CurrentPage = tab });
					}
					Line(1, "Tabs: " + string.Join(" | ", labels));
				}
			if (page.IsBusy)
				Line(1, "(busy)");
			ReadElement(page, 1, null);
		}

		static IEnumerable<XF.Element> Children(XF.Element element) => ((XF.IElementController)element).LogicalChildren;

		/// <summary>
		/// Prints an element and what it holds; label is the text of the Label before it.
		/// </summary>
		void ReadElement(XF.Element element, int depth, string label)
		{
			if (element is XF.VisualElement visual && !visual.IsVisible)
				return;
			var name = (element as XF.VisualElement)?.AutomationId ?? element.StyleId;
			switch (element)
			{
				case XF.Label l:
					var text = l.FormattedText?.ToString() ?? l.Text;
					if (!string.IsNullOrEmpty(text))
					{
						Line(depth, "Label " + Quote(text));
						AddGestures(l, name, text);
					}
					return;
				case XF.Button b:
					Line(depth, "Button " + Quote(b.Text) + (b.IsEnabled ? "" : " (disabled)"));
					Targets.Add(new Target { Id = name, Text = b.Text, Tap = () => { if (b.IsEnabled) ((XF.IButtonController)b).SendClicked(); } });
					return;
				case XF.Entry e:
					var entryLabel = label ?? e.Placeholder;
					Line(depth, "Entry " + (entryLabel != null ? Quote(entryLabel) + " " : "") + Quote(e.IsPassword ? new string('*', (e.Text ?? "").Length) : e.Text));
					Targets.Add(new Target { Id = name, Text = entryLabel, Type = t => e.Text = t, Tap = () => e.Focus() });
					return;
				case XF.Editor ed:
					Line(depth, "Editor " + (label != null ? Quote(label) + " " : "") + Quote(ed.Text));
					Targets.Add(new Target { Id = name, Text = label ?? ed.Placeholder, Type = t => ed.Text = t });
					return;
				case XF.SearchBar s:
					Line(depth, "SearchBar " + Quote(s.Text) + (string.IsNullOrEmpty(s.Text) && s.Placeholder != null ? " (hint " + Quote(s.Placeholder) + ")" : ""));
					Targets.Add(new Target { Id = name, Text = s.Placeholder ?? label, Type = t => s.Text = t, Tap = s.OnSearchButtonPressed });
					return;
				case XF.Switch sw:
					Line(depth, "Switch " + (label != null ? Quote(label) + " " : "") + (sw.IsToggled ? "on" : "off"));
					Targets.Add(new Target { Id = name, Text = label, Tap = () => sw.IsToggled = !sw.IsToggled });
					return;
				case XF.CheckBox cb:
					Line(depth, "CheckBox " + (label != null ? Quote(label) + " " : "") + "[" + (cb.IsChecked ? "x" : " ") + "]");
					Targets.Add(new Target { Id = name, Text = label, Tap = () => cb.IsChecked = !cb.IsChecked });
					return;
				case XF.DatePicker dp:
					Line(depth, "DatePicker " + (label != null ? Quote(label) + " " : "") + dp.Date.ToString("yyyy-MM-dd"));
					Targets.Add(new Target { Id = name, Text = label, Tap = () => FormsHost.OpenDatePicker(dp) });
					return;
				case XF.TimePicker tp:
					Line(depth, "TimePicker " + (label != null ? Quote(label) + " " : "") + tp.Time.ToString("hh\\:mm"));
					Targets.Add(new Target { Id = name, Text = label, Tap = () => FormsHost.OpenTimePicker(tp) });
					return;
				case XF.Picker pk:
					Line(depth, "Picker " + ((label ?? pk.Title) != null ? Quote(label ?? pk.Title) + " " : "") + Quote(pk.SelectedItem?.ToString()));
					Targets.Add(new Target { Id = name, Text = label ?? pk.Title, Tap = () => FormsHost.OpenPicker(pk) });
					return;
				case XF.ActivityIndicator ai:
					if (ai.IsRunning)
						Line(depth, "(working)");
					return;
				case XF.ProgressBar pb:
					Line(depth, "ProgressBar " + (int)(pb.Progress * 100) + "%");
					return;
				case XF.WebView wv:
					Line(depth, "WebView " + ((wv.Source as XF.UrlWebViewSource)?.Url ?? (wv.Source as XF.HtmlWebViewSource)?.Html ?? ""));
					return;
				case XF.Image _:
					AddGestures((XF.View)element, name, null);
					return;
				case XF.ListView list:
					ReadFormsList(list, depth);
					return;
				case XF.TableView table:
					ReadTable(table, depth);
					return;
				case XamDataGrid grid:
					ReadGrid(grid, depth);
					return;
			}
			if (element is XF.View view)
				AddGestures(view, name, FirstText(view));
			string lastLabel = null;
			foreach (var child in Children(element).ToList())
			{
				ReadElement(child, depth, lastLabel);
				lastLabel = child is XF.Label childLabel && (childLabel.IsVisible) ? childLabel.Text : null;
			}
		}

		/// <summary>
		/// A data grid prints its headers and rows; a tap selects the row.
		/// </summary>
		void ReadGrid(XamDataGrid grid, int depth)
		{
			Line(depth, grid.GetType().Name + ": " + string.Join(" | ", grid.GetHeaderTexts()));
			var index = 0;
			foreach (var row in grid.GetRowTexts())
			{
				var n = Rows++;
				var text = string.Join(" | ", row);
				Line(depth + 1, "#" + n + " " + text);
				var i = index++;
				Targets.Add(new Target { Row = n, Text = text, Tap = () => grid.SelectRow(i) });
			}
		}

		static string FirstText(XF.Element element)
		{
			if (element is XF.Label l)
				return l.Text;
			if (element is XF.Button b)
				return b.Text;
			foreach (var child in Children(element))
			{
				var text = FirstText(child);
				if (!string.IsNullOrEmpty(text))
					return text;
			}
			return null;
		}

		void AddGestures(XF.View view, string name, string text)
		{
			foreach (var tap in view.GestureRecognizers.OfType<XF.TapGestureRecognizer>())
			{
				var recognizer = tap;
				Targets.Add(new Target { Id = name, Text = text, Tap = () => recognizer.SendTapped(view) });
			}
		}

		/// <summary>
		/// The texts of a cell, and its controls' states, joined.
		/// </summary>
		string CellText(XF.Cell cell)
		{
			switch (cell)
			{
				case XF.TextCell text:
					return string.Join(" | ", new[] { text.Text, text.Detail }.Where(s => !string.IsNullOrEmpty(s)));
				case XF.SwitchCell sw:
					return sw.Text + " | " + (sw.On ? "on" : "off");
				case XF.EntryCell entry:
					return entry.Label + " | " + Quote(entry.Text);
				case XF.ViewCell viewCell:
					var model = new ScreenModel();
					if (viewCell.View != null)
						model.ReadElement(viewCell.View, 0, null);
					Targets.AddRange(model.Targets);
					return string.Join(" | ", model.ToString().Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()));
			}
			return cell.ToString();
		}

		void AddCell(XF.Cell cell, int depth, Action tap)
		{
			var n = Rows++;
			var inner = Targets.Count;
			var text = CellText(cell);
			foreach (var t in Targets.Skip(inner))
				t.InRow = n;
			Line(depth, "#" + n + " " + text + (cell.IsEnabled ? "" : " (disabled)"));
			Action hold = cell.ContextActions.Count > 0 ? () => FormsHost.OpenContextActions(cell) : (Action)null;
			Action<string> type = null;
			if (cell is XF.EntryCell entry)
				type = t => entry.Text = t;
			if (cell is XF.SwitchCell sw)
				tap += () => sw.On = !sw.On;
			var parts = cell is XF.ViewCell viewCell && viewCell.View != null ? Texts(viewCell.View).Where(t => !string.IsNullOrEmpty(t)).ToArray() : new string[0];
			Targets.Add(new Target { Row = n, Text = (cell as XF.EntryCell)?.Label ?? text, Parts = parts, Tap = () => { if (cell.IsEnabled) tap(); }, Hold = hold, Type = type });
		}

		/// <summary>
		/// The label and button texts of an element, which name the cell that holds it.
		/// </summary>
		static IEnumerable<string> Texts(XF.Element element) =>
			element is XF.VisualElement v && !v.IsVisible ? new string[0] : element is XF.Label l ? new[] { l.Text } : element is XF.Button b ? new[] { b.Text } : Children(element).SelectMany(Texts);

		void ReadFormsList(XF.ListView list, int depth)
		{
			Line(depth, "ListView");
			var items = ((XF.ITemplatedItemsView<XF.Cell>)list).TemplatedItems;
			if (list.IsGroupingEnabled)
			{
				for (var g = 0; g < items.Count; g++)
				{
					var group = items.GetGroup(g);
					Line(depth + 1, "-- " + (group.HeaderContent != null ? CellText(group.HeaderContent) : "") + " --");
					for (var i = 0; i < group.Count; i++)
					{
						var cell = group[i];
						int gi = g, ii = i;
						AddCell(cell, depth + 1, () => list.NotifyRowTapped(gi, ii, cell));
					}
				}
				return;
			}
			for (var i = 0; i < items.Count; i++)
			{
				var cell = items[i];
				var index = i;
				AddCell(cell, depth + 1, () => list.NotifyRowTapped(index, cell));
			}
		}

		void ReadTable(XF.TableView table, int depth)
		{
			Line(depth, "TableView");
			foreach (var section in table.Root)
			{
				if (!string.IsNullOrEmpty(section.Title))
					Line(depth + 1, "-- " + section.Title + " --");
				foreach (var cell in section)
				{
					var c = cell;
					AddCell(c, depth + 1, () => FormsHost.TapCell(c));
				}
			}
		}

		#endregion
	}
}
