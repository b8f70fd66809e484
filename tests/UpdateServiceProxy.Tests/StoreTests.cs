/*
 * Tests the file-backed stores: the XML news store with its date and version filters and catalog
 * lookup, the XML product catalog, tax department codes, update extension file lists, the special
 * category names, and the round trips of UpdateInfoEx and ContactInfo. Each test gets its own
 * temporary directory from TempDirTest. The directory is created in a field initializer and
 * deleted recursively on Dispose, and xUnit builds and disposes a new instance for every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using TORDALOR.UpdateServiceProxy;
using TORDALOR.UpdateServiceProxy.Common;
using TORDALOR.UpdateServiceProxy.Common.ProductInfoCatalog;
using Xunit;

namespace UpdateServiceProxy.Tests
{
	public abstract class TempDirTest : IDisposable
	{
		protected readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

		protected string P(string name) => Path.Combine(Dir, name);

		/// <summary>
		/// By default an item is published yesterday and expires in 30 days, both counted from
		/// today's UTC midnight. A null version leaves ProductVersion null, and Title and Text
		/// carry the version so items can be told apart.
		/// </summary>
		protected static NewsItem News(string category, string version, int pubDays = -1, int expDays = 30) => new NewsItem
		{
			Id = Guid.NewGuid(), Category = category, ProductVersion = version == null ? null : new Version(version), Title = "t" + version, Text = "x" + version,
			PublishDateUTC = DateTime.UtcNow.Date.AddDays(pubDays), ExpirationDateUTC = DateTime.UtcNow.Date.AddDays(expDays)
		};

		public void Dispose() => Directory.Delete(Dir, true);
	}

	public class StoreTests : TempDirTest
	{
		[Fact]
		public void NewsStoreSaveReplacesFileAndLoadAllReadsItBack()
		{
			var store = new NewsItemsStore(P("news.xml"));
			// These three items must be replaced, not appended to, by the second Save, so only the
			// two later items load back.
			store.Save(new[] { News("A", "1.0"), News("A", "1.1"), News("A", "1.2") });
			var items = new[] { News("A", "1.2"), News("B", null, -3, 2) };
			store.Save(items);
			Func<NewsItem, object> fields = n => (n.Id, n.Category, n.ProductVersion, n.PublishDateUTC, n.ExpirationDateUTC, n.Title, n.Text);
			Assert.Equal(items.Select(fields), store.LoadAll().Select(fields));
			// No news.tmp file may be left next to news.xml after saving.
			Assert.False(File.Exists(P("news.tmp")));
		}

		[Fact]
		public void NewsItemWithoutVersionIsReadWithoutProductVersion()
		{
			var store = new NewsItemsStore(P("news.xml"));
			store.Save(new[] { News("A", null) });
			// A null version is written as version="*"; stripping that attribute checks that a
			// missing attribute also loads as a null version.
			File.WriteAllText(P("news.xml"), File.ReadAllText(P("news.xml")).Replace(" version=\"*\"", ""));
			Assert.Null(Assert.Single(store.LoadAll()).ProductVersion);
			// The item was published one day ago, after the cutoff five days back, so the
			// date-based Load still returns it.
			Assert.Single(store.Load("A", DateTime.UtcNow.Date.AddDays(-5)));
		}

		[Fact]
		public void LoadByDateKeepsCategoryPublishedSinceAndNotExpired()
		{
			var fresh = News("A", "1.0");
			var store = new NewsItemsStore(P("news.xml"));
			// The cutoff is five days back: the -10 item was published before it, the -3 item
			// expired yesterday, and B is another category, so only fresh remains.
			store.Save(new[] { fresh, News("A", "1.0", -10), News("A", "1.0", -3, -1), News("B", "1.0") });
			Assert.Equal(new[] { fresh.Id }, store.Load("A", DateTime.UtcNow.Date.AddDays(-5)).Select(n => n.Id));
		}

		[Fact]
		public void LoadByVersionTakesRangeFromExclusiveToInclusiveWithoutStar()
		{
			var store = new NewsItemsStore(P("news.xml"));
			store.Save(new[] { "1.0", "1.5", "2.0", "2.5", null }.Select(v => News("A", v)).Append(News("B", "1.5")).ToList());
			// The range is (1.0, 2.0]: 1.0 is excluded as the lower bound, 1.5 and 2.0 are kept,
			// 2.5 is above it, and neither the null-version item nor category B is returned.
			Assert.Equal(new[] { "t1.5", "t2.0" }, store.Load("A", new Version(1, 0), new Version(2, 0)).Select(n => n.Title));
		}

		[Fact]
		public void LoadExTakesReleaseDateFromCatalogAndNeedsOne()
		{
			var catalog = new ProductInfoXmlCatalog(P("products.xml"));
			catalog.AddProductInfo("A", "1.5", new DateTime(2024, 3, 5));
			new NewsItemsStore(P("news.xml")).Save(new[] { News("A", "1.5"), News("A", "2.0") });
			var items = new NewsItemsStore(P("news.xml"), catalog).LoadEx("A", new Version(1, 0), new Version(3, 0));
			// Version 1.5 is in the catalog and gets its release date; 2.0 is not and gets null.
			Assert.Equal(new DateTime?[] { new DateTime(2024, 3, 5), null }, items.Select(n => n.ReleaseDate));
			// Without a catalog, LoadEx throws here.
			Assert.Throws<NullReferenceException>(() => new NewsItemsStore(P("news.xml")).LoadEx("A", new Version(1, 0), new Version(3, 0)));
		}

		[Fact]
		public void CatalogAddsFindsAndDeletesVersions()
		{
			// This first instance writes products.xml and the second reads it, so adding 1.3 keeps
			// 1.2.
			new ProductInfoXmlCatalog(P("products.xml")).AddProductInfo("A", "1.2", new DateTime(2024, 1, 2));
			var catalog = new ProductInfoXmlCatalog(P("products.xml"));
			catalog.AddProductInfo("A", "1.3", null);
			// B with an empty version is neither found nor listed below.
			catalog.AddProductInfo("B", "", null);
			var found = catalog.GetProductInfoBy("A", new Version(1, 2));
			Assert.Equal(new DateTime(2024, 1, 2), found.ReleaseDate);
			// Version 1.2 has Build -1 and 1.2.0 has Build 0, so they are unequal and the lookup
			// misses.
			Assert.Null(catalog.GetProductInfoBy("A", new Version(1, 2, 0)));
			Assert.Null(catalog.GetProductInfoBy("B", new Version(1, 2)));
			// Each entry becomes name, version and whether it has a release date, for example
			// "A1.2True".
			Func<IProductInfoCatalog, IEnumerable<string>> all = c => c.GetAllProductsInfo().Select(p => p.ProductName + p.ProductVersion + p.ReleaseDate.HasValue);
			Assert.Equal(new[] { "A1.2True", "A1.3False" }, all(catalog));
			catalog.DeleteProductInfo(found);
			// A new instance reads the file, confirming the deletion was written out.
			Assert.Equal(new[] { "A1.3False" }, all(new ProductInfoXmlCatalog(P("products.xml"))));
		}

		[Fact]
		public void TaxDepartmentCodesRoundTripThroughFileAndStream()
		{
			// The file is then read both by path and from a stream, and both must give hash 42 and
			// the codes in order.
			new TaxDepartmentCodesStore { HashCode = 42, TaxDepartmentCodes = new[] { "7701", "7702" } }.Save(P("codes.xml"));
			var fromFile = TaxDepartmentCodesStore.Load(P("codes.xml"));
			using (var stream = File.OpenRead(P("codes.xml")))
			{
				var fromStream = TaxDepartmentCodesStore.LoadFromXml(stream);
				Assert.Equal((42, "7701,7702"), (fromFile.HashCode, string.Join(",", fromFile.TaxDepartmentCodes)));
				Assert.Equal((42, "7701,7702"), (fromStream.HashCode, string.Join(",", fromStream.TaxDepartmentCodes)));
			}
		}

		[Fact]
		public void ExtensionInfoDescribesFileAndSaveXmlReplacesLongerList()
		{
			var content = new byte[] { 1, 2, 3 };
			File.WriteAllBytes(P("a.tif"), content);
			var info = UpdateExtensionInfo.Create(P("a.tif"));
			// FileName has no directory, FileSize is the 3-byte length, and FileHash is the base64
			// MD5 of the content.
			Assert.Equal(("a.tif", 3L, Convert.ToBase64String(MD5.Create().ComputeHash(content))), (info.FileName, info.FileSize, info.FileHash));
			Assert.Equal(info.FileHash, UpdateExtensionInfo.Create("a.tif", 3, content).FileHash);
			UpdateExtensionInfo.SaveXml(P("list.xml"), new[] { info, info, info });
			// Saving one item over a three-item file must leave exactly one item, so the old
			// content cannot survive past the new XML.
			UpdateExtensionInfo.SaveXml(P("list.xml"), new[] { info });
			Assert.True(new UpdateExtensionInfoEqualityComparer().Equals(info, UpdateExtensionInfo.LoadXml(P("list.xml"), false).Single()));
		}

		[Theory]
		[InlineData(true, new[] { "a.tif" })]
		[InlineData(false, new string[0])]
		public void CreateManyTakesOnlyFilesThePredicateMatches(bool withPredicate, string[] expected)
		{
			File.WriteAllText(P("a.tif"), "a");
			File.WriteAllText(P("b.xml"), "b");
			Predicate<FileInfo> match = f => f.Extension == ".tif";
			// Without a predicate, CreateMany is expected to return no files at all.
			Assert.Equal(expected, UpdateExtensionInfo.CreateMany(Dir, withPredicate ? match : null).Select(i => i.FileName));
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void LoadXmlOfBrokenFileGivesEmptyOnlyWhenIgnoringErrors(bool ignoreErrors)
		{
			// "<broken" is not well-formed XML: with ignoreErrors the load gives an empty list,
			// otherwise InvalidOperationException.
			File.WriteAllText(P("list.xml"), "<broken");
			if (ignoreErrors)
				Assert.Empty(UpdateExtensionInfo.LoadXml(P("list.xml"), true));
			else
				Assert.Throws<InvalidOperationException>(() => UpdateExtensionInfo.LoadXml(P("list.xml"), false));
		}

		[Fact]
		public void SpecialCategoriesAreTheThreeCriticalVersions()
		{
			// The three names ending in CriticalVersion count as special; "Setting" does not.
			Assert.Equal(new[] { true, true, true, false },
				new[] { "CriticalVersion", "TORDALOR.Client3.CriticalVersion", "GNIVCExpress3.CriticalVersion", "Setting" }.Select(c => c.IsSpecialCategory()));
		}

		[Fact]
		public void UpdateInfoExAndContactInfoRoundTripThroughXml()
		{
			var info = new UpdateInfoEx { Version = new Version(3, 1, 2), FileName = "u.update", RelatedFilePath = "r", Size = 7, Hash = "h", Description = "d" };
			var back = UpdateInfoEx.LoadFromString(UpdateInfoEx.SaveToString(info));
			Assert.Equal((info.Version, "u.update", "r", 7L, "h", "d"), (back.Version, back.FileName, back.RelatedFilePath, back.Size, back.Hash, back.Description));
			// ToUpdateInfo must return the base UpdateInfo type itself, carrying the shared
			// fields.
			var plain = back.ToUpdateInfo();
			Assert.Equal((typeof(UpdateInfo), info.Version, "u.update", "r", 7L), (plain.GetType(), plain.Version, plain.FileName, plain.RelatedFilePath, plain.Size));

			var stream = new MemoryStream();
			new ContactInfo { Person = "Иванов", Phone = "123", Request = new byte[] { 9, 8 } }.SerializeToStream(stream);
			// Rewinds the stream, because writing leaves the position at the end.
			stream.Position = 0;
			var contact = new ContactInfo();
			contact.SerializeFromStream(stream);
			Assert.Equal(("Иванов", "123", "CQg="), (contact.Person, contact.Phone, Convert.ToBase64String(contact.Request)));
		}
	}
}
