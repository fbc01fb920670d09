/*
 * Stand-in for the Android device that runs an app: one UI thread (the main looper) that runs the
 * activity, posted work, timers and animation ticks; and a screen that prints the visible page as
 * a numbered text tree and takes one command a line: tap N, type N TEXT, back, sleep, resume, quit.
 * Opened URIs are printed as "open URI ...". No renderer or layout engine is rebuilt.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;

namespace Android
{
	public static class Host
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static readonly List<Action> tapActions = new List<Action>();
		static readonly List<Action<string>> typeActions = new List<Action<string>>();
		static Thread uiThread;
		static Action rowTap;
		static readonly System.Net.Http.HttpClient http = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(5) };
		static Xamarin.Forms.Platform.Android.FormsAppCompatActivity shown;

		/// <summary>Every URI that the app asked the device to open, oldest first.</summary>
		public static List<string> OpenedUris { get; } = new List<string>();

		public static bool Finished { get; private set; }

		public static bool IsUIThread { get { return Thread.CurrentThread == uiThread; } }

		public static Application Application { get { return shown?.Application; } }

		/// <summary>Starts the UI thread and on it the app's MainLauncher activity; returns the first screen.</summary>
		public static string Start(Assembly app)
		{
			var type = app.GetTypes().First(t => t.GetCustomAttribute<App.ActivityAttribute>()?.MainLauncher == true);
			uiThread = new Thread(Loop) { IsBackground = true, Name = "main" };
			uiThread.Start();
			Invoke(() =>
			{
				var activity = (App.Activity)Activator.CreateInstance(type);
				activity.Create(null);
				activity.Resume();
			});
			return Settle();
		}

		static void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(new LooperContext());
			foreach (var action in queue.GetConsumingEnumerable())
			{
				// An exception from posted work is printed and the loop moves on to the next
				// action. On a device, an uncaught exception on the main thread ends the app.
				try
				{
					action();
				}
				catch (Exception ex)
				{
					Console.WriteLine("error on the UI thread: " + ex);
				}
			}
		}

		class LooperContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) { Host.Post(() => d(state)); }
			public override void Send(SendOrPostCallback d, object state) { Host.Invoke(() => d(state)); }
		}

		public static void Post(Action action)
		{
			if (!queue.IsAddingCompleted)
				queue.Add(action);
		}

		/// <summary>Runs the action on the UI thread and waits for it.</summary>
		public static void Invoke(Action action)
		{
			if (IsUIThread)
			{
				action();
				return;
			}
			Exception error = null;
			using (var done = new ManualResetEventSlim())
			{
				Post(() =>
				{
					try { action(); }
					catch (Exception ex) { error = ex; }
					finally { done.Set(); }
				});
				done.Wait();
			}
			if (error != null)
				throw new InvalidOperationException(error.Message, error);
		}

		internal static void Show(Xamarin.Forms.Platform.Android.FormsAppCompatActivity activity)
		{
			shown = activity;
		}

		internal static void OpenUri(Uri uri)
		{
			lock (OpenedUris)
				OpenedUris.Add(uri.ToString());
			Console.WriteLine("open URI " + uri);
		}

		internal static void Finish()
		{
			Finished = true;
			Console.WriteLine("activity finished");
		}

		internal static void Quit()
		{
			Finished = true;
			queue.CompleteAdding();
		}

		/// <summary>The page on top: the last modal page, else the main page (or, inside, its current page).</summary>
		public static Page VisiblePage(Application app, bool inner)
		{
			if (app == null)
				return null;
			var page = app.NavigationProxy.ModalStack.LastOrDefault() ?? app.MainPage;
			while (inner && page is NavigationPage navigation && navigation.CurrentPage != null)
				page = navigation.CurrentPage;
			return page;
		}

		/// <summary>Runs one screen command and returns the screen after it.</summary>
		public static string Execute(string line)
		{
			var parts = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
			string error = null;
			if (parts.Length > 0)
			{
				Invoke(() => error = Run(parts));
			}
			return error ?? Settle();
		}

		static string Run(string[] parts)
		{
			int n;
			switch (parts[0])
			{
				case "tap":
					if (parts.Length < 2 || !int.TryParse(parts[1], out n) || n < 1 || n > tapActions.Count || tapActions[n - 1] == null)
						return "nothing to tap there\n";
					tapActions[n - 1]();
					return null;
				case "type":
					if (parts.Length < 2 || !int.TryParse(parts[1], out n) || n < 1 || n > typeActions.Count || typeActions[n - 1] == null)
						return "nothing to type into there\n";
					typeActions[n - 1](parts.Length > 2 ? parts[2] : "");
					return null;
				case "back":
					shown?.OnBackPressed();
					return null;
				case "sleep":
					shown?.Pause();
					return null;
				case "resume":
					shown?.Resume();
					return null;
				case "quit":
					Quit();
					return "";
				default:
					return "commands: tap N, type N TEXT, back, sleep, resume, quit\n";
			}
		}

		/// <summary>Waits until the UI thread and the pool are idle and the shown page is not busy, then prints it.</summary>
		public static string Settle()
		{
			Func<bool> busy = () =>
			{
				bool result = true;
				Invoke(() => result = VisiblePage(Application, true)?.IsBusy == true);
				return result;
			};
			var deadline = DateTime.UtcNow.AddSeconds(20);
			Thread.Sleep(150);
			while (!Finished && DateTime.UtcNow < deadline)
			{
				if (!busy() && queue.Count == 0 && ThreadPool.PendingWorkItemCount == 0)
				{
					Thread.Sleep(100);
					if (!busy())
						break;
				}
				Thread.Sleep(50);
			}
			if (Finished)
				return "";
			string screen = null;
			Invoke(() => screen = Print());
			return screen;
		}

		static string Print()
		{
			tapActions.Clear();
			typeActions.Clear();
			var text = new StringBuilder();
			var page = VisiblePage(Application, true);
			if (page == null)
				return "(no page)\n";
			text.Append("== ");
			for (var outer = page.Parent as NavigationPage; outer != null; outer = outer.Parent as NavigationPage)
				text.Append(outer.GetType().Name).Append(" > ");
			text.Append(page.GetType().Name);
			if (!string.IsNullOrEmpty(page.Title))
				text.Append(" \"").Append(page.Title).Append('"');
			text.Append('\n');
			Walk(page, 1, text);
			return text.ToString();
		}

		static void Line(StringBuilder text, int depth, string line, Action tap, Action<string> type = null)
		{
			tapActions.Add(tap ?? rowTap);
			typeActions.Add(type);
			text.Append(tapActions.Count.ToString().PadLeft(3)).Append(' ')
				.Append(new string(' ', depth * 2)).Append(line.Replace("\n", "\\n")).Append('\n');
		}

		static Action Tapper(View view)
		{
			var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
			if (taps.Count > 0)
				return () => taps.ForEach(t => t.SendTapped(view));
			return view.Parent is View parent && !(parent is ListView) ? Tapper(parent) : null;
		}

		static void Walk(Element element, int depth, StringBuilder text)
		{
			if (element is VisualElement visual && !visual.IsVisible)
				return;
			switch (element)
			{
				case Label label:
					Line(text, depth, "label: " + (label.FormattedText?.ToString() ?? label.Text), Tapper(label));
					return;
				case Button button:
					Line(text, depth, "button: " + button.Text + (button.IsEnabled ? "" : " (disabled)"), () => ((IButtonController)button).SendClicked());
					return;
				case SearchBar search:
					Line(text, depth, "search: " + search.Text, null, value => search.Text = value);
					return;
				case Entry entry:
					Line(text, depth, "entry: " + entry.Text + (string.IsNullOrEmpty(entry.Placeholder) ? "" : " (" + entry.Placeholder + ")"),
						null, value => entry.Text = value);
					return;
				case Switch toggle:
					Line(text, depth, "switch: " + (toggle.IsToggled ? "on" : "off"), () => toggle.IsToggled = !toggle.IsToggled);
					return;
				case Image image:
					Line(text, depth, "image: " + Describe(image.Source), Tapper(image));
					return;
				case ListView list:
					WalkList(list, depth, text);
					return;
				case ViewCell cell:
					Walk(cell.View, depth, text);
					return;
				case TextCell cell:
					Line(text, depth, "cell: " + cell.Text + (string.IsNullOrEmpty(cell.Detail) ? "" : " / " + cell.Detail), null);
					return;
			}
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				Walk(child, depth, text);
		}

		static void WalkList(ListView list, int depth, StringBuilder text)
		{
			Line(text, depth, "list:", null);
			if (list.ItemsSource == null)
				return;
			int groupIndex = 0;
			foreach (var group in list.ItemsSource.Cast<object>().ToList())
			{
				if (list.IsGroupingEnabled)
				{
					if (list.GroupHeaderTemplate != null)
						Walk(Realize(list, list.GroupHeaderTemplate, group), depth + 1, text);
					else
						Line(text, depth + 1, "group: " + group, null);
					int index = 0;
					foreach (var item in ((IEnumerable)group).Cast<object>().ToList())
						WalkRow(list, item, groupIndex, index++, depth + 2, text);
				}
				else
				{
					WalkRow(list, group, 0, groupIndex, depth + 1, text);
				}
				groupIndex++;
			}
		}

		static void WalkRow(ListView list, object item, int groupIndex, int index, int depth, StringBuilder text)
		{
			var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, list) : list.ItemTemplate;
			Action tap = () => list.NotifyRowTapped(groupIndex, index, null);
			if (template == null)
			{
				Line(text, depth, "row: " + item, tap);
				return;
			}
			var cell = Realize(list, template, item);
			var background = (cell as ViewCell)?.View?.BackgroundColor ?? Color.Default;
			Line(text, depth, background == Color.Default ? "row:" : "row: (background " + background.ToHex() + ")", tap);
			rowTap = tap;
			Walk(cell, depth + 1, text);
			rowTap = null;
		}

		static Element Realize(ListView list, DataTemplate template, object item)
		{
			var content = (Element)template.CreateContent();
			content.Parent = list;
			content.BindingContext = item;
			return content;
		}

		static string Describe(ImageSource source)
		{
			switch (source)
			{
				case null:
					return "(none)";
				case FileImageSource file:
					return file.File;
				case UriImageSource uri:
					try
					{
						var bytes = http.GetByteArrayAsync(uri.Uri).Result;
						return uri.Uri + " (" + bytes.Length + " bytes)";
					}
					catch (Exception ex)
					{
						return uri.Uri + " (unreadable: " + ex.GetBaseException().Message + ")";
					}
				case StreamImageSource stream:
					try
					{
						using (var data = stream.Stream(CancellationToken.None).Result)
						using (var copy = new MemoryStream())
						{
							data.CopyTo(copy);
							return "stream (" + copy.Length + " bytes)";
						}
					}
					catch (Exception ex)
					{
						return "stream (unreadable: " + ex.GetBaseException().Message + ")";
					}
				default:
					return source.ToString();
			}
		}

		/// <summary>Prints the screen, then reads commands from standard input until quit or the end.</summary>
		public static void Run(Assembly app)
		{
			Console.Write(Start(app));
			string line;
			while (!Finished && (line = Console.ReadLine()) != null)
			{
				Console.WriteLine("> " + line);
				Console.Write(Execute(line));
			}
		}
	}
}
