using System.Windows.Controls;
using StandIn;
using Xunit;

namespace ZendeTia.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void InstalledOutOfBrowserStartShowsTheMainPage()
        {
            var app = AppSession.StartFresh();

            var page = Assert.IsType<MainPage>(app.RootVisual);
            Assert.IsType<MainContent>(page.MainContent);
            Assert.True(Host.IsVisible(page.MainContent));
            Assert.NotNull(AppSession.Find<CardFaceDesigner>("DesignerFront"));
        }
    }
}
