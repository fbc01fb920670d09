using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BeldeZo.Core;
using BeldeZo.Data;
using BeldeZo.IO;
using Xamarin.Forms;
using Xunit;

namespace App.Tests
{
	/// <summary>The rules that part 001's jobs rest on: the data layer, the unit scheme and the helpers.</summary>
	public class AppRuleTests
	{
		static readonly Database Stored = new Database("data.db");

		public AppRuleTests()
		{
			// The app starts first: it sets the proxy that the data layer's requests read once.
			_ = AppHost.FirstScreen;
		}

		[Fact]
		public void FetchedListsAreReadFromTheDatabaseAfterwards()
		{
			// Four contacts are fetched and stored. After the table is cut to one row, the next
			// list read gives one, so the list is read back from the database rather than from the
			// response.
			var all = DataManager.Instance.RetrieveList<Contact>();
			Assert.Equal(4, all.Count);
			Stored.DeleteAllAndInsertList<Contact>(all.Take(1).ToList());
			try
			{
				Assert.Single(DataManager.Instance.RetrieveList<Contact>());
			}
			finally
			{
				Stored.DeleteAllAndInsertList<Contact>(all);
			}
		}

		[Fact]
		public void ListsFallBackToTheDatabaseWhenTheServiceFails()
		{
			// The service has no Organization list: the stored rows are read instead.
			Stored.DeleteAllAndInsertList<Organization>(new List<Organization> { new Organization { Id = 5, FullName = "Stored" } });
			Assert.Equal("Stored", DataManager.Instance.RetrieveList<Organization>().Single().FullName);

			// While the service is stopped, the firm 2 list read returns as many rows as the whole
			// stored FirmAuth table, the News read gives null, and UpdateSingle gives null too,
			// which the outer Assert.Null checks.
			var auths = DataManager.Instance.RetrieveList<FirmAuth>(2);
			Assert.Equal("Ali Çınar", auths.Single().Name);
			Assert.Null(AppHost.WhileTheServiceIsDown(() =>
			{
				Assert.Equal(Stored.SelectList<FirmAuth>().Count, DataManager.Instance.RetrieveList<FirmAuth>(2).Count);
				Assert.Null(DataManager.Instance.RetrieveSingle<News>(1));
				return DataManager.Instance.UpdateSingle(new News { Id = 1 }, 1, "Title");
			}));
		}

		[Fact]
		public void SingleReadsUpdateTheStoredRowAndUpdateSingleMergesTheNamedFields()
		{
			// The list read leaves Banner null, while the single read stores a row with Banner set
			// and with the full certificate list.
			Assert.Null(DataManager.Instance.RetrieveList<Firm>().Single(f => f.Id == 2).Banner);
			var full = DataManager.Instance.RetrieveSingle<Firm>(2);
			Assert.Equal("ISO 9001,ISO 14001", full.Certificates);
			Assert.NotNull(Stored.SelectSingle<Firm>(2).Banner);

			var local = new Firm { Id = 2, Name = "Eski", Sector = "Eski", City = "Yerel" };
			// Only the named fields are copied from the fetched firm onto local, the unknown name
			// is passed over, and the same object is returned. City keeps its local value, and the
			// stored row now has City Yerel, so the merged object is written back.
			var merged = DataManager.Instance.UpdateSingle(local, 2, "Name,Sector,Unknown");
			Assert.Same(local, merged);
			Assert.Equal("Çınar Makine", local.Name);
			Assert.Equal("Makine İmalatı", local.Sector);
			Assert.Equal("Yerel", local.City);
			Assert.Equal("Yerel", Stored.SelectSingle<Firm>(2).City);

			// A fresh single read overwrites the stored row with the service's City again.
			DataManager.Instance.RetrieveSingle<Firm>(2);
			Assert.Equal("Denizli", Stored.SelectSingle<Firm>(2).City);
		}

		[Fact]
		public void WebServicePagesLists()
		{
			// With 1 and 1 as arguments the service returns only news 2.
			var page = new WebService("http://api.example:8080/api/").RetrieveList<News>(1, 1);
			Assert.Equal(2, page.Single().Id);
		}

		/// <summary>
		/// Builds a unit whose Code is its id as text and whose default name is "u" plus the id.
		/// </summary>
		static Unit U(int id, string type, int parent, int order, string name = null)
		{
			return new Unit { Id = id, Type = type, ParentId = parent, Order = order, Name = name ?? "u" + id, Code = id.ToString() };
		}

		[Fact]
		public void OrganizationSchemeBuildsSortsAndFillsDirectorships()
		{
			var units = new List<Unit>
			{
				U(1, "M", 0, 2, "Fen"), U(2, "B", 1, 2), U(3, "B", 1, 1), U(4, "G", 3, 2), U(5, "G", 3, 1),
				U(6, "M", 0, 1, "Kültür"), U(7, "B", 6, 1), U(8, "X", 0, 1), U(9, "B", 99, 1)
			};
			var scheme = new OrganizationScheme();
			scheme.Build(units);
			// Build takes each unit it places out of the list. Unit 8 of type X also goes, though
			// it appears in no directorship below; only unit 9, whose parent 99 is absent, is
			// left.
			Assert.Equal(new[] { 9 }, units.Select(u => u.Id));

			scheme.Sort();
			var collection = new ObservableCollection<UnitDirectorship>();
			scheme.Fill(ref collection);

			// Sort orders by Order: Kültür (1) before Fen (2). Under Fen, unit 3 (order 1) comes
			// first, followed by its children 5 and 4 by their order, then unit 2.
			Assert.Equal(new[] { "Kültür", "Fen" }, collection.Select(d => d.Name));
			Assert.Equal(new[] { 7 }, collection[0].Select(u => u.Id));
			Assert.Equal(new[] { 3, 5, 4, 2 }, collection[1].Select(u => u.Id));
		}

		[Fact]
		public void UnitColoursFollowTheFirstCodeSegmentAndLightenPerSegment()
		{
			var converter = new UnitColorConverter();
			Assert.Null(converter.Convert(null, typeof(Color), null, null));
			// Each code segment multiplies the base colour by 1.2: "8.3.1" has three segments, so
			// green times 1.2 three times; "10" has one, so gray times 1.2. A null value gives
			// null, and "42" gives White.
			var green = (Color)converter.Convert("8.3.1", typeof(Color), null, null);
			Assert.Equal(Color.Green.G * 1.2 * 1.2 * 1.2, green.G, 3);
			Assert.Equal(0, green.R);
			Assert.Equal(Color.Gray.R * 1.2, ((Color)converter.Convert("10", typeof(Color), null, null)).R, 3);
			Assert.Equal(Color.White, converter.Convert("42", typeof(Color), null, null));
		}

		class Sample
		{
			public int Id { get; set; }
			public string Name { get; set; }
		}

		[Fact]
		public void UtilitiesReadJsonAndCheckProperties()
		{
			// Array elements that are not objects (the number 3 and the inner array) are skipped,
			// and the two objects keep their order.
			Assert.Equal(new[] { "a", "b" }, Utilities.JsonToList<Sample>("[{\"Name\":\"a\"}, 3, [1], {\"Name\":\"b\"}]").Select(s => s.Name));
			Assert.Equal(2, Utilities.JsonToObservableCollection<Sample>("[{\"Id\":1},{\"Id\":2}]").Count);
			Assert.Equal(7, Utilities.JsonToObject<Sample>("{\"Id\":7}").Id);
			Assert.ThrowsAny<Exception>(() => Utilities.JsonToObject<Sample>("[{\"Id\":7}]"));

			// Null input and an object with a null string property count as empty; Id 0 with Name
			// set does not.
			Assert.True(Utilities.IsAnyNullOrEmpty(null));
			Assert.True(Utilities.IsAnyNullOrEmpty(new Sample { Id = 1 }));
			Assert.False(Utilities.IsAnyNullOrEmpty(new Sample { Name = "x" }));
		}

		[Fact]
		public void PrepareSearchIgnoresCaseAndAccents()
		{
			Assert.Equal("", Utilities.PrepareSearch(null));
			// Null gives the empty string. Letters are lowered and marks dropped: É to e, Ö to o,
			// Ç to c, ş to s.
			Assert.Equal("elan ozdemir cesme", Utilities.PrepareSearch("Élan ÖZDEMIR Çeşme"));
		}

		[Fact]
		public void FirmJoinsItsAddressAndPhonesSkippingBlanks()
		{
			var firm = new Firm { Address1 = "Cad. 1", Address2 = " ", District = "Merkez", City = "Denizli", Phone1Code = "0258", Phone1 = "111", Phone2 = "222", Phone3Code = "0258" };
			// The blank Address2 is skipped, and parts join with single spaces. A code with its
			// number gets a space between; a number alone stays as is; a code alone keeps its
			// trailing space; neither gives the empty string.
			Assert.Equal("Cad. 1 Merkez Denizli", firm.Address);
			Assert.Equal("0258 111", firm.Phone1WithCode);
			Assert.Equal("222", firm.Phone2WithCode);
			Assert.Equal("0258 ", firm.Phone3WithCode);
			Assert.Equal("", firm.Phone4WithCode);
		}
	}
}
