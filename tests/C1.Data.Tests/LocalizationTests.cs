/*
 * Checks that localized descriptions, categories and strings follow the current UI culture when
 * switching between Japanese and English in one process. It also checks that a type marked for
 * licensing still validates without a valid license.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using C1.Util.Localization;
using C1.Win;
using Xunit;

namespace C1.Data.Tests
{
	public class LocalizationTests
	{
		const string FillFilterText = "Gets or sets the filter criteria for filling the table with data.";

		/// <summary>
		/// The saved UI culture is restored in finally, so a failing assertion cannot leave the
		/// thread in another culture for later tests.
		/// </summary>
		static void InCulture(string name, Action action)
		{
			CultureInfo saved = Thread.CurrentThread.CurrentUICulture;
			Thread.CurrentThread.CurrentUICulture = new CultureInfo(name);
			try
			{
				action();
			}
			finally
			{
				Thread.CurrentThread.CurrentUICulture = saved;
			}
		}

		[Fact]
		public void JapaneseAndEnglishInOneProcess()
		{
			InCulture("ja-JP", () =>
			{
				Assert.Equal("テーブルにデータを挿入するためのフィルタ基準を取得または設定します。", new C1DescriptionAttribute("C1ExpressTable.FillFilter", FillFilterText).Description);
				Assert.Equal("挿入", new C1CategoryAttribute("Fill").Category);
				Assert.Equal("不正なテーブル名", Localizer.GetString("Invalid table name"));
			});
			InCulture("en-US", () =>
			{
				Assert.Equal(FillFilterText, new LocalizedDescriptionAttribute("C1ExpressTable.FillFilter", FillFilterText).Description);
				Assert.Equal("Fill", new LocalizedCategoryAttribute("Fill").Category);
				Assert.Equal("Invalid table name", Localizer.GetString("Invalid table name"));
			});
			// Returning to ja-JP after en-US must give the Japanese category again, so the lookup
			// follows the culture at each call rather than one fixed at first use.
			InCulture("ja-JP", () => Assert.Equal("挿入", new LocalizedCategoryAttribute("Fill").Category));
		}

		[LicenseProvider(typeof(ProviderInfo))]
		class Licensed
		{
		}

		[Fact]
		public void ComponentsRunUnlicensed()
		{
			ProviderInfo.LicenseInfo info = ProviderInfo.Validate(typeof(Licensed), null);
			Assert.False(info.Valid);
			Assert.True(info.NeedWatermark);
			// LicenseManager.Validate throws when the provider grants no license. Reaching the
			// assertion therefore shows that ProviderInfo grants one, keyed by ProviderInfo.State,
			// even though its own Validate reported it invalid and needing a watermark.
			using (License license = LicenseManager.Validate(typeof(Licensed), new Licensed()))
			{
				Assert.Equal(ProviderInfo.State, license.LicenseKey);
			}
		}
	}
}
