using System.Threading.Tasks;
using PelteMex.Rubicon.Printing;
using Xunit;

namespace Embedded.Tests.PelteMexRubiconPrinting
{
	public class PrintTests
	{
		private static readonly PrintSize Letter = new PrintSize { Width = 612, Height = 792 };

		private static AtomSizeInfo Page(float width, float height) =>
			new AtomSizeInfo { AtomId = "p1", Width = width, Height = height };

		// The host's print dialog asks the page print manager where each page lands on the paper.
		[Fact]
		public async Task FitScalesAWidePageOntoTurnedPaperAndCentresIt()
		{
			var options = new PagePrintOptions { PaperSize = Letter, Scaling = PrintPageScaling.Fit, Orientation = PageOrientation.PerPage };
			var manager = new PagePrintManager(null, null, null, null);

			var size = Assert.Single(await manager.GetPageOutputSizes(new[] { Page(1024, 768) }, options));

			Assert.True(size.Landscape);
			Assert.Equal(792f / 1024f, size.Scale, 4);
			Assert.Equal(792f, size.Width, 2);
			Assert.Equal(594f, size.Height, 2);
			Assert.Equal(0f, size.OffsetX, 2);
			Assert.Equal(9f, size.OffsetY, 2);
		}

		[Fact]
		public void ActualKeepsSizeAtTheCornerAndCenterCentresOnPortraitPaper()
		{
			var actual = PrintPageSizeInfo.Create(Page(400, 300),
				new PagePrintOptions { PaperSize = Letter, Scaling = PrintPageScaling.Actual, Orientation = PageOrientation.Portrait });
			var centred = PrintPageSizeInfo.Create(Page(400, 300),
				new PagePrintOptions { PaperSize = Letter, Scaling = PrintPageScaling.Center, Orientation = PageOrientation.Portrait });

			Assert.False(actual.Landscape);
			Assert.Equal(1f, actual.Scale);
			Assert.Equal((0f, 0f), (actual.OffsetX, actual.OffsetY));
			Assert.Equal(1f, centred.Scale);
			Assert.Equal((106f, 246f), (centred.OffsetX, centred.OffsetY));
		}
	}
}
