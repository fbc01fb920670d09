/*
 * Tests the rules behind the SDK's jobs directly, without driving the screen: server
 * compatibility, usage detection, page building, preconditions, issue bookkeeping, Config's choice
 * of server and assemblies, assembly inspection, Forms version detection, and the status page
 * model. Each test's constructor takes the first screen, so the SDK is initialised as the example
 * starts it. Work that builds Forms objects or touches Coordinator state runs on the host's UI
 * thread through OnUIThread or Android.Host.Invoke. Private Coordinator methods are reached
 * through reflection. Shared state such as issues, config flags and application properties is
 * saved before and restored in finally blocks.
 */
using System;
using System.Linq;
using System.Reflection;
using AssemblyBuilder = System.Reflection.Emit.AssemblyBuilder;
using AssemblyBuilderAccess = System.Reflection.Emit.AssemblyBuilderAccess;
using Newtonsoft.Json.Linq;
using UXDivers.Gorilla;
using UXDivers.Gorilla.Platform;
using Xamarin.Forms;
using Xunit;

namespace Sdk.Tests
{
	/// <summary>
	/// Empty types in this assembly for the XAML below to name as roots; SamplePage and SampleItem
	/// also serve to register this assembly with Config.
	/// </summary>
	public class SamplePage : ContentPage
	{
	}

	public class SampleItem
	{
	}

	/// <summary>
	/// A generic root for the x:TypeArguments cases.
	/// </summary>
	public class GenericPage<T> : ContentPage
	{
	}

	/// <summary>The rules that the SDK's jobs rest on.</summary>
	public class SdkRuleTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so each test reaches the first screen first.
		/// </summary>
		public SdkRuleTests()
		{
			// The SDK runs initialised, as the example starts it.
			_ = SdkHost.FirstScreen;
		}

		/// <summary>
		/// The result is read after Invoke returns, so this relies on Invoke waiting until the work
		/// has run.
		/// </summary>
		static T OnUIThread<T>(Func<T> work)
		{
			T result = default(T);
			Android.Host.Invoke(() => result = work());
			return result;
		}

		[Fact]
		public void ServerCompatibilityAcceptsItsOwnTheListedAndTheKnownVersions()
		{
			// The SDK's own version is accepted even with no list.
			Assert.True(ServerCompatibility.IsCompatible("0.9.1.2", null));
			Assert.True(ServerCompatibility.IsCompatible("1.0.0.0", new[] { "0.9.1.2" }));
			// This version is accepted although the list names only another one.
			Assert.True(ServerCompatibility.IsCompatible("0.9.0.5", new[] { "2.0.0.0" }));
			// Neither the own version nor listed, so it is refused.
			Assert.False(ServerCompatibility.IsCompatible("1.0.0.0", new[] { "0.9.1.1" }));
		}

		[Fact]
		public void SdkUsageTellsThePlayerAndStoreBuildsFromTheSdk()
		{
			// Each dynamic assembly takes its name from a private static field of SdkUsageHelper,
			// so the test uses exactly the names it checks.
			Func<string, Assembly> named = field => AssemblyBuilder.DefineDynamicAssembly(new AssemblyName(
				(string)typeof(SdkUsageHelper).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)), AssemblyBuilderAccess.Run);
			try
			{
				SdkUsageHelper.Initialize(named("PlayerAssemblyName"), null);
				Assert.Equal(SdkUsage.Player, SdkUsageHelper.Usage);
				// The player assembly with a config that registers assemblies counts as modified.
				SdkUsageHelper.Initialize(named("PlayerAssemblyName"), new Config().RegisterAssemblyFromType<SamplePage>());
				Assert.Equal(SdkUsage.PlayerModified, SdkUsageHelper.Usage);
				SdkUsageHelper.Initialize(named("PlayerStoreAssemblyName"), null);
				Assert.Equal(SdkUsage.Store, SdkUsageHelper.Usage);
				// With no assembly the usage is Unknown.
				SdkUsageHelper.Initialize(null, null);
				Assert.Equal(SdkUsage.Unknown, SdkUsageHelper.Usage);
			}
			finally
			{
				// Restores the example's assembly, which gives Sdk usage as other tests expect.
				SdkUsageHelper.Initialize(typeof(Preview.MainActivity).Assembly, null);
			}
		}

		/// <summary>
		/// PageBuilder runs on the UI thread; on failure it returns null and adds the issue to
		/// payload.errors.
		/// </summary>
		static Page Build(string xaml, PayloadBase payload)
		{
			return OnUIThread(() => new PageBuilder().BuildXamlPage(xaml, payload));
		}

		const string Forms = "xmlns=\"http://xamarin.com/schemas/2014/forms\" xmlns:x=\"http://schemas.microsoft.com/winfx/2009/xaml\"";

		[Fact]
		public void PageBuilderResolvesTheRootType()
		{
			var payload = new PayloadBase();
			Assert.IsType<ContentPage>(Build("<ContentPage " + Forms + "><Label Text=\"x\" /></ContentPage>", payload));
			Assert.IsType<SamplePage>(Build("<local:SamplePage " + Forms + " xmlns:local=\"clr-namespace:Sdk.Tests;assembly=Sdk.Tests\" />", payload));
			// x:TypeArguments closes the generic root, with a type from this assembly or an x:
			// type.
			Assert.IsType<GenericPage<SampleItem>>(Build("<local:GenericPage " + Forms +
				" xmlns:local=\"clr-namespace:Sdk.Tests;assembly=Sdk.Tests\" x:TypeArguments=\"local:SampleItem\" />", payload));
			Assert.IsType<GenericPage<string>>(Build("<local:GenericPage " + Forms +
				" xmlns:local=\"clr-namespace:Sdk.Tests;assembly=Sdk.Tests\" x:TypeArguments=\"x:String\" />", payload));
			// A ContentView root is wrapped in a ContentPage whose Content is that view.
			var wrapped = Assert.IsType<ContentPage>(Build("<ContentView " + Forms + "><Label Text=\"x\" /></ContentView>", payload));
			Assert.IsType<Label>(Assert.IsType<ContentView>(wrapped.Content).Content);
			// After only successful builds, errors stays null.
			Assert.Null(payload.errors);

			// A clr-namespace without an assembly part cannot be resolved.
			Assert.Null(Build("<local:SamplePage " + Forms + " xmlns:local=\"clr-namespace:Sdk.Tests\" />", payload));
			Assert.Contains("names no assembly", payload.errors[0].summary);
			Assert.Null(Build("<local:GenericPage " + Forms + " xmlns:local=\"clr-namespace:Sdk.Tests;assembly=Sdk.Tests\" x:TypeArguments=\"nope:SampleItem\" />", payload));
			Assert.Contains("'nope' is not declared", payload.errors[0].summary);
			// Both failures are kept, with the newest first: the second failure is at index 0.
			Assert.Equal(2, payload.errors.Length);
		}

		/// <summary>
		/// EvaluatePreconditions is private, so it is called by reflection with a single
		/// precondition, on the UI thread.
		/// </summary>
		static bool Evaluate(Precondition precondition, UpdatePayload payload)
		{
			var evaluate = typeof(Coordinator).GetMethod("EvaluatePreconditions", BindingFlags.NonPublic | BindingFlags.Instance);
			return OnUIThread(() => (bool)evaluate.Invoke(Coordinator.Instance, new object[] { new[] { precondition }, payload }));
		}

		/// <summary>
		/// The object to check is put in the page's resources with key TestObject, and absolutePath
		/// becomes the position of any error.
		/// </summary>
		static Precondition TestObject(string testObject, string typeName, string assembly = "Xamarin.Forms.Core")
		{
			return new Precondition
			{
				xaml = "<ContentPage " + Forms + "><ContentPage.Resources>" + testObject + "</ContentPage.Resources></ContentPage>",
				typeCheck = new TypeCheck { assembly = assembly, typeName = typeName },
				absolutePath = "/x/Page.xaml"
			};
		}

		[Fact]
		public void PreconditionsCheckTypesAndNonEmptyProperties()
		{
			var payload = new UpdatePayload();
			// A mustFail precondition fails and adds its own issue as the only error.
			Assert.False(Evaluate(new Precondition { mustFail = new Issue { summary = "fails" } }, payload));
			Assert.Equal("fails", payload.errors.Single().summary);

			payload = new UpdatePayload();
			// A Label is a View, so the check passes and adds no errors.
			Assert.True(Evaluate(TestObject("<Label x:Key=\"TestObject\" Text=\"x\" />", "Xamarin.Forms.View"), payload));
			Assert.Null(payload.errors);

			// The payload is reused, so each new error is read at index 0.
			Assert.False(Evaluate(TestObject("<Label x:Key=\"TestObject\" />", "Xamarin.Forms.Button"), payload));
			Assert.StartsWith("Types do not match.", payload.errors[0].summary);
			Assert.Equal("/x/Page.xaml", payload.errors[0].position.file);

			// The object matches the derived type Label, so its Text must not be empty, and here
			// Text is unset.
			var derived = TestObject("<Label x:Key=\"TestObject\" />", "Xamarin.Forms.View");
			derived.derivedTypeChecks = new[] { new DerivedTypeCheck { derivedType = new TypeCheck { assembly = "Xamarin.Forms.Core", typeName = "Xamarin.Forms.Label" }, notEmptyPropertyName = "Text" } };
			Assert.False(Evaluate(derived, payload));
			Assert.Equal("Xamarin.Forms.Label.Text property can't be empty.", payload.errors[0].summary);

			// The type's assembly cannot be found, which fails the check.
			Assert.False(Evaluate(TestObject("<Label x:Key=\"TestObject\" />", "Some.Type", "Unknown.Assembly"), payload));
			Assert.Contains("Can't find assembly Unknown.Assembly", payload.errors[0].summary);
		}

		[Fact]
		public void IssuesAreKeptUntilANewerTargetOrServerReplacesThem()
		{
			var coordinator = Coordinator.Instance;
			var flags = BindingFlags.NonPublic | BindingFlags.Instance;
			var process = typeof(Coordinator).GetMethod("ProcessMessageErrors", flags);
			var cleanup = typeof(Coordinator).GetMethod("CleanupErrors", flags);
			Android.Host.Invoke(() =>
			{
				var saved = coordinator.Errors.ToList();
				var behavior = coordinator.Config.SwitchToStatusPageBehavior;
				try
				{
					coordinator.Errors.Clear();
					var request = new Issue { summary = "request", scope = "Req" };
					var solution = new Issue { summary = "solution", scope = "Sol" };
					// The payload is followed by three out parameters; reflection writes their
					// values back into args.
					var args = new object[] { new PayloadBase { serverStartTime = "1", targetId = 5, errors = new[] { request, solution } }, null, null, null };
					process.Invoke(coordinator, args);
					Assert.Equal(new object[] { true, true, false }, args.Skip(1));
					// Processing stamps each issue with the payload's targetId.
					Assert.Equal(5, request.targetId);

					// A newer target from the same server start removes the Req issue but keeps
					// the Sol one.
					cleanup.Invoke(coordinator, new object[] { new PayloadBase { serverStartTime = "1", targetId = 6 }, false });
					Assert.Equal(new[] { solution }, coordinator.Errors);
					// A new serverStartTime clears every issue.
					cleanup.Invoke(coordinator, new object[] { new PayloadBase { serverStartTime = "2", targetId = 1 }, false });
					Assert.Empty(coordinator.Errors);

					coordinator.Config.SwitchToStatusPageBehavior = SwitchStatusPageBehavior.Never;
					args = new object[] { new PayloadBase { errors = new[] { new Issue() } }, null, null, null };
					process.Invoke(coordinator, args);
					// With Never, the first out value is false.
					Assert.Equal(false, args[1]);
				}
				finally
				{
					// Restores the behaviour and the saved issues even if an assertion failed.
					coordinator.Config.SwitchToStatusPageBehavior = behavior;
					coordinator.Errors.Clear();
					coordinator.Errors.AddRange(saved);
				}
			});
		}

		[Fact]
		public void ConfigPrefersTheLastServerWhileTheConfiguredOneIsUnchanged()
		{
			// These are the app's own properties, so they are copied first and restored in
			// finally.
			var properties = Application.Current.Properties;
			var saved = properties.ToList();
			Uri a = new Uri("http://a.test:1"), b = new Uri("http://b.test:2");
			try
			{
				properties.Clear();
				// With nothing stored, the configured address is used.
				Assert.Equal(a, new Config(a).GetMostLikelyServerAddress());
				properties[Config.LastConnectedServerAddressKey] = b;
				// An equal but separate Uri shows that the stored config address is compared by
				// value.
				properties[Config.LastConfigServerAddressKey] = new Uri("http://a.test:1");
				// The stored configured address equals a, so the last connected b wins.
				Assert.Equal(b, new Config(a).GetMostLikelyServerAddress());
				// A Config made from a name also gets the last connected address.
				Assert.Equal(b, new Config("name").GetMostLikelyServerAddress());
				// Turning off RememberLastConnectedServerAddress always gives the configured
				// address.
				Assert.Equal(a, new Config(a) { RememberLastConnectedServerAddress = false }.GetMostLikelyServerAddress());
				properties[Config.LastConfigServerAddressKey] = b;
				// The stored configured address now differs from a, so the configured a is used.
				Assert.Equal(a, new Config(a).GetMostLikelyServerAddress());
			}
			finally
			{
				properties.Clear();
				foreach (var pair in saved)
					properties[pair.Key] = pair.Value;
			}
		}

		[Fact]
		public void ConfigRegistersEachAssemblyOnce()
		{
			// Null registrations are ignored; SamplePage and SampleItem share this assembly, and
			// Label and ContentPage share the Forms core assembly, so two assemblies remain.
			var config = new Config().RegisterAssembly(null).RegisterAssemblies(null)
				.RegisterAssemblyFromType<SamplePage>()
				.RegisterAssembliesFromTypes<SampleItem, Label, ContentPage>();
			// Both sides are sorted by FullName, so the order of registration does not matter.
			Assert.Equal(new[] { typeof(SamplePage).Assembly, typeof(Label).Assembly }.OrderBy(x => x.FullName), config.KnownAssemblies.OrderBy(x => x.FullName));
			Assert.Empty(new Config().KnownAssemblies);
		}

		[Fact]
		public void AssemblyInspectorDescribesFormsAsJson()
		{
			// Both the compact and the full JSON form are checked.
			foreach (var compact in new[] { true, false })
			{
				var state = new InspectorState(true, FormsFacts.IsFormsImagePropertyHeuristic, FormsFacts.GetRestriction);
				var json = JObject.Parse(AssemblyInspector.ExtractAssembly(FormsFacts.CoreAssembly, state, compact));
				Assert.NotEmpty(json["types"]);
				// The image heuristic marks the Source property of an Image type.
				Assert.Contains(json["imageProperties"], p => ((string)p["type"]).EndsWith("Image") && (string)p["property"] == "Source");
				Assert.Contains(json["types"], t => t["dataTemplatePropRestrictions"] != null);
			}

			// JsonWriter nests an object, a named array "rows", an unnamed array and a value, so
			// the parsed rows[0][0] is "x".
			var text = new System.Text.StringBuilder();
			var writer = new JsonWriter(text);
			writer.StartObject();
			writer.StartArray("rows");
			writer.StartArray();
			writer.AddValue("x");
			writer.EndArray();
			writer.EndArray();
			writer.EndObject();
			Assert.Equal("x", (string)JObject.Parse(text.ToString())["rows"][0][0]);
		}

		[Fact]
		public void FormsVersionIsMatchedExactlyOrByTypeCountOrDefaultsToTheNewest()
		{
			bool exact;
			// These five counts match a known version exactly, giving one version and exact true.
			Assert.Equal(new[] { "2.1.0.6513-pre4" }, FormsVersionDetector.GetFormsVersion(260, 525, 2614, 2085, 11485, out exact));
			Assert.True(exact);
			// With only the first count given, a version is still returned, but exact is false.
			Assert.Equal("1.5.0.6396-pre1", FormsVersionDetector.GetFormsVersion(227, 0, 0, 0, 0, out exact)[0]);
			Assert.False(exact);
			// A count beyond the table falls back to the newest version listed.
			Assert.Equal("2.3.0.34-pre1", FormsVersionDetector.GetFormsVersion(999, 0, 0, 0, 0, out exact)[0]);
			Assert.False(exact);
		}

		[Fact]
		public void StatusPageGroupsIssuesAndCanHideGeneralOnes()
		{
			var coordinator = Coordinator.Instance;
			Android.Host.Invoke(() =>
			{
				var errors = coordinator.Errors.ToList();
				var warnings = coordinator.Warnings.ToList();
				try
				{
					// The Sol-scoped error is the general issue; the Req-scoped warning is not.
					var general = new Issue { summary = "general", scope = "Sol" };
					coordinator.Errors.Clear();
					coordinator.Warnings.Clear();
					coordinator.Errors.Add(general);
					coordinator.Warnings.Add(new Issue { summary = "warning", scope = "Req" });
					var model = new StatusPageViewModel(issue => { });

					// Errors come before warnings in the model's groups.
					Assert.Equal(new[] { IssueType.Errors, IssueType.Warnings }, model.Issues.Select(g => g.Type));
					model.SelectedIssue = general;
					model.ShowGeneralIssues = false;
					Assert.Equal(IssueType.Warnings, model.Issues.Single().Type);
					// Hiding general issues drops the errors group and clears the selection, which
					// was that general issue.
					Assert.Null(model.SelectedIssue);
					Assert.True(model.HasGeneralIssues);
					// HasGeneralIssues stays true while the count covers only the warning still
					// shown.
					Assert.Equal(1, model.IssuesCount);
				}
				finally
				{
					// The coordinator's visibility flag is set back to true along with the saved
					// issue lists.
					coordinator.GeneralIssuesAreVisible = true;
					coordinator.Errors.Clear();
					coordinator.Errors.AddRange(errors);
					coordinator.Warnings.Clear();
					coordinator.Warnings.AddRange(warnings);
				}
			});
		}
	}
}
