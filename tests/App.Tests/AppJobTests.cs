using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using BeldeZo.Data;
using BeldeZo.IO;
using Xamarin.Forms;
using Xunit;

namespace App.Tests
{
	/// <summary>Part 001's jobs, driven through the host stand-in's screen against the API stand-in.</summary>
	public class AppJobTests
	{
		/// <summary>
		/// Starts the app if needed, then reads the current screen with the empty command, which
		/// runs nothing and only settles and prints. If an earlier test left pages pushed, back is
		/// pressed up to five times; for example, a firm card over the firm list needs two. The
		/// assertion fails the test when five are not enough.
		/// </summary>
		static string Home()
		{
			_ = AppHost.FirstScreen;
			var screen = AppHost.Do("");
			for (int i = 0; i < 5 && !screen.StartsWith("== NavigationPage > MainPage"); i++)
				screen = AppHost.Do("back");
			Assert.StartsWith("== NavigationPage > MainPage", screen);
			return screen;
		}

		/// <summary>
		/// Gives the home screen and the line text "button: " plus the menu name to Screen.Tap, and
		/// returns the screen it yields.
		/// </summary>
		static string Open(string menu)
		{
			return Screen.Tap(Home(), "button: " + menu);
		}

		/// <summary>Builds a page on the UI thread and waits for its bound list; true when every change to it came on the UI thread.</summary>
		static bool FilledOnTheUIThread<T>(Func<ObservableCollection<T>> build)
		{
			ObservableCollection<T> data = null;
			var onUIThread = new List<bool>();
			// Building the page and attaching the handler happen in one UI-thread step, so no
			// posted UI work can change the collection between them.
			Android.Host.Invoke(() =>
			{
				data = build();
				// Changes may arrive on any thread, so the list is locked; each entry records
				// whether that change ran on the UI thread.
				data.CollectionChanged += (s, e) => { lock (onUIThread) onUIThread.Add(Android.Host.IsUIThread); };
			});
			// Polls for the first item up to 50 times at 100 ms, about five seconds; if data is
			// still empty after that, the check below gives false.
			for (int i = 0; i < 50 && data.Count == 0; i++)
				Thread.Sleep(100);
			lock (onUIThread)
				return data.Count > 0 && onUIThread.Count > 0 && onUIThread.All(ui => ui);
		}

		[Fact]
		public void TickerJoinsTheAnnouncementsAndFallsBackWithoutAny()
		{
			Assert.Contains("label:    - Su kesintisi: Cuma 10:00-14:00 Merkez Mahallesi        - Belediye meclis toplantısı 20 Aralık'ta     ", Home());

			// Keeps the stored announcements and empties the table, so the PrompterView built
			// below finds none.
			var stored = new Database("data.db").SelectList<Announcement>();
			new Database("data.db").DeleteAllAndInsertList<Announcement>(new List<Announcement>());
			try
			{
				string text = null;
				// The view is built on the UI thread; with no announcements its text must start
				// with the fixed welcome line.
				Android.Host.Invoke(() => text = new BeldeZo.Views.PrompterView().PrompterText);
				Assert.StartsWith("- Kurumsal mobil uygulamamıza hoş geldiniz.", text);
			}
			finally
			{
				// Restores the rows even when the assertion fails, since Home and later tests read
				// the same database.
				new Database("data.db").DeleteAllAndInsertList<Announcement>(stored);
			}
		}

		[Fact]
		public void CarouselShowsHeadlineImagesAndATapOpensTheShownLink()
		{
			var screen = Home();
			// The third printed line holds the carousel image. Which headline shows depends on
			// timing, so 78 or 81 bytes are both accepted, and the count decides which link the
			// tap must have opened.
			var image = screen.Split('\n')[2];
			Assert.Matches(@"image: stream \((78|81) bytes\)", image);
			Screen.Tap(screen, "image: stream");
			Assert.Equal(image.Contains("78") ? "https://example.org/manset/1" : "https://example.org/manset/2", AppHost.LastUri);

			// Reloads: to a shorter list while the second headline shows, and back; one fade chain
			// runs, so the next fade-in, 7 s on, shows the first headline again.
			var database = new Database("data.db");
			var stored = database.SelectList<Headline>();
			BeldeZo.Views.CarouselView carousel = null;
			// Reads, on the UI thread, the byte length of the stream behind this carousel's
			// current image; 78 marks the first headline.
			Func<long> shown = () =>
			{
				long length = 0;
				Android.Host.Invoke(() => length = ((StreamImageSource)((Image)carousel.Content).Source).Stream(CancellationToken.None).Result.Length);
				return length;
			};
			// A separate carousel, not the one on screen, is loaded with the full headline list.
			Android.Host.Invoke(() => { carousel = new BeldeZo.Views.CarouselView(); carousel.UpdateData(); });
			database.DeleteAllAndInsertList<Headline>(stored.Take(1).ToList());
			try
			{
				// With the stored list cut to the first headline, a reload must show that headline
				// at once.
				Android.Host.Invoke(() => carousel.UpdateData());
				Assert.Equal(78, shown());
			}
			finally
			{
				database.DeleteAllAndInsertList<Headline>(stored);
			}
			Android.Host.Invoke(() => carousel.UpdateData());
			// 8.5 s leaves room past the 7 s fade-in named above before checking which headline
			// shows.
			Thread.Sleep(8500);
			Assert.Equal(78, shown());
		}

		[Fact]
		public void CorporateGroupsItemsShowsTextOrOpensLinksAndGoesBack()
		{
			var screen = Open("Kurumsal");
			// A row line prints before its cell's lines, so each title follows a "row:" line, and
			// group headers print as labels.
			Assert.Matches(@"label: Başkan\n.*row:.*\n.*Başkanın Mesajı\n.*row:.*\n.*Özgeçmiş\n.*label: Kurumsal\n.*row:.*\n.*Misyon ve Vizyon", screen);

			var text = Screen.Tap(screen, "Başkanın Mesajı");
			Assert.Contains("label: Değerli hemşehrilerimiz, belediyemiz hizmetinizdedir.", text);
			// The list being gone shows the tap pushed a text page rather than opening a link.
			Assert.DoesNotContain("list:", text);

			screen = AppHost.Do("back");
			Assert.Contains("list:", screen);
			// A link item opens its URI instead of a page.
			Screen.Tap(screen, "Faaliyet Raporu");
			Assert.Equal("https://example.org/rapor.pdf", AppHost.LastUri);
			// Lines are numbered anew at each print, so the empty command reprints the screen
			// before the back image is tapped.
			Assert.StartsWith("== NavigationPage > MainPage", Screen.Tap(AppHost.Do(""), "image: back.png"));
		}

		[Fact]
		public void NewsListsSearchesByTitleAndShowsTheFullItem()
		{
			var screen = Open("Haberler");
			Assert.Contains("label: Yeni park açıldı", screen);
			Assert.Contains("label: 12.12.2026", screen);

			screen = Screen.Tap(screen, "image: search_icon.png");
			// Screen.Line gives the number of the search line for the type command; the upper-case
			// query still finds the lower-case title.
			screen = AppHost.Do("type " + Screen.Line(screen, "search:") + " PARK");
			Assert.Contains("Yeni park açıldı", screen);
			Assert.DoesNotContain("Asfalt", screen);

			var detail = Screen.Tap(screen, "Yeni park açıldı");
			Assert.Contains("image: stream (84 bytes)", detail);
			Assert.Contains("label: Merkez Mahallesi'ndeki yeni park hizmete girdi.", detail);
			Assert.DoesNotContain("list:", detail);
			Assert.Contains("list:", AppHost.Do("back"));
		}

		[Fact]
		public void UnitsAreGroupedByDirectorshipColouredAndShowBodies()
		{
			var screen = Open("Birimler");
			// Row lines carry their cell's background colour in hex where one is set; the row
			// named Eski Kayıt must not appear at all.
			Assert.Matches(@"label: Kültür Müdürlüğü\n.*row: \(background #FF00B800\)\n.*Kütüphane\n.*label: Fen İşleri Müdürlüğü\n.*row: \(background #FFFF0000\)\n.*Asfalt Şefliği\n.*row:.*\n.*Şantiye Ekibi\n.*row:.*\n.*Yol Bakım Birimi", screen);
			Assert.DoesNotContain("Eski Kayıt", screen);

			// Tapping this row leaves the printed screen exactly as it was, so it opens nothing.
			Assert.Equal(screen, Screen.Tap(screen, "Şantiye Ekibi"));
			var detail = Screen.Tap(screen, "Kütüphane");
			Assert.Contains("label: Halk kütüphanesi, hafta içi 09:00-18:00.", detail);
			Assert.Contains("image: stream (103 bytes)", detail);
			Assert.Contains("list:", AppHost.Do("back"));
		}

		[Fact]
		public void FacilitiesShowTheFetchedItem()
		{
			var screen = Open("Tesisler");
			var detail = Screen.Tap(screen, "Spor Salonu");
			Assert.Contains("label: Basketbol ve voleybol sahası.", detail);
			Assert.Contains("image: stream (", detail);
			Assert.Contains("list:", AppHost.Do("back"));

			// A facility that can't be fetched shows nothing, and back leaves the page.
			Assert.Contains("list:", AppHost.WhileTheServiceIsDown(() => Screen.Tap(screen, "Kapalı Yüzme Havuzu")));
			Assert.StartsWith("== NavigationPage > MainPage", AppHost.Do("back"));
			Assert.True(FilledOnTheUIThread(() => new BeldeZo.Pages.FacilityPage().Data));
		}

		[Fact]
		public void FirmsSearchIgnoringAccentsAndShowTheirCard()
		{
			var screen = Open("Firmalar");
			screen = Screen.Tap(screen, "image: search_icon.png");
			int search = Screen.Line(screen, "search:");
			// Each type command replaces the search text, so the three queries run one after
			// another on the same search line.
			Assert.Contains("Ege Gıda", AppHost.Do("type " + search + " ÖZ"));
			screen = AppHost.Do("type " + search + " ozdemir");
			Assert.Contains("Özdemir Tekstil", screen);
			Assert.DoesNotContain("Ege Gıda", screen);

			var card = Screen.Tap(AppHost.Do("type " + search + " tekstil"), "Özdemir Tekstil");
			Assert.StartsWith("== FirmDetailPage", card);
			Assert.Contains("button: 0258 111 22 50", card);
			Assert.DoesNotContain("Firma görseli bulunmuyor.", card);
			Assert.Contains("label: ISO 9001, ISO 14001", card);
			Assert.Contains("label: Çin, Japonya", card);
			Assert.Contains("label: Genel Müdür\\nAyşe Özdemir", card);
			Assert.DoesNotContain("Yetkili bilgisi bulunmuyor.", card);

			Screen.Tap(card, "button: Sanayi Cad. No:1");
			Assert.Equal("geo:0,0?q=Sanayi+Cad.+No%3A1+Merkez+20000+Denizli", AppHost.LastUri);
			Screen.Tap(card, "button: www.firma1.example");
			Assert.Equal("http://www.firma1.example/", AppHost.LastUri);

			// Relies on the firm image being the card's fourth printed line; the image page prints
			// only that image.
			var image = AppHost.Do("tap 4");
			Assert.Equal("== ImagePage\n  1   image: stream (93 bytes)\n", image);
			// Tapping the image page's only line returns to the card.
			Assert.StartsWith("== FirmDetailPage", AppHost.Do("tap 1"));
			Assert.StartsWith("== FirmPage", AppHost.Do("back"));
			Assert.StartsWith("== NavigationPage > MainPage", AppHost.Do("back"));

			// A firm without images or authorities shows the three placeholder texts.
			var plain = Screen.Tap(Open("Firmalar"), "Ege Gıda");
			Assert.Contains("Firma görseli bulunmuyor.", plain);
			Assert.Contains("Ürün görseli bulunmuyor.", plain);
			Assert.Contains("Yetkili bilgisi bulunmuyor.", plain);

			// A firm that can't be fetched opens nothing, and back leaves the list.
			screen = Open("Firmalar");
			// The screen taken while the service is down must still be the firm list.
			Assert.StartsWith("== FirmPage", AppHost.WhileTheServiceIsDown(() => Screen.Tap(screen, "Ege Gıda")));
			Assert.StartsWith("== NavigationPage > MainPage", AppHost.Do("back"));
		}

		[Fact]
		public void ContactRowsOpenByType()
		{
			var screen = Open("Bize Ulaşın");
			Assert.Contains("image: stream (72 bytes)", screen);
			Screen.Tap(screen, "Cumhuriyet Meydanı");
			Assert.Equal("geo:0,0?q=Cumhuriyet+Meydanı+No%3A1+Merkez", AppHost.LastUri);
			Screen.Tap(screen, "bilgi@belediye.example");
			Assert.Equal("mailto:bilgi@belediye.example", AppHost.LastUri);
			Screen.Tap(screen, "+902581112233");
			Assert.Equal("tel:+902581112233", AppHost.LastUri);
			Screen.Tap(screen, "label: https://belediye.example");
			Assert.Equal("https://belediye.example/", AppHost.LastUri);
			// Same UI-thread check as for facilities, on the contact page's bound data.
			Assert.True(FilledOnTheUIThread(() => new BeldeZo.Pages.ContactPage().Data));
		}

		[Fact]
		public void SocialButtonsOpenTheirPages()
		{
			// Each tap starts from a fresh Home, since the social buttons are on the main page.
			Screen.Tap(Home(), "button: Facebook");
			Assert.Equal("https://www.facebook.com/", AppHost.LastUri);
			Screen.Tap(Home(), "button: Twitter");
			Assert.Equal("https://www.twitter.com/", AppHost.LastUri);
		}

		[Fact]
		public void SearchControlShowsOnlyForSearchablePagesAndBackFollowsDepth()
		{
			Assert.DoesNotContain("search_icon.png", Open("Kurumsal"));

			var screen = Open("Haberler");
			Assert.DoesNotContain("search:", screen);
			screen = Screen.Tap(screen, "image: search_icon.png");
			Assert.Contains("search:", screen);
			// A second tap on the search icon hides the search bar again.
			screen = Screen.Tap(screen, "image: search_icon.png");
			Assert.DoesNotContain("search:", screen);

			var detail = Screen.Tap(screen, "Asfalt");
			// The detail page has no search icon, and going back brings the icon back on the news
			// page.
			Assert.DoesNotContain("search_icon.png", detail);
			screen = AppHost.Do("back");
			Assert.StartsWith("== NewsPage", screen);
			Assert.Contains("search_icon.png", screen);
			Assert.StartsWith("== NavigationPage > MainPage", AppHost.Do("back"));
		}
	}
}
