/*
 * Tests the storage browser tree: creating, renaming, deleting and saving card groups and sets,
 * dirty tracking, showing a set's cards, and importing a text file into a set. The helpers are
 * shared with other tests: Click presses a named button, Choose presses a visible button by its
 * text, ClickItem clicks the header of a visible tree item found through its name TextBox, NewItem
 * picks an entry from BtnNew's menu, and TypeName replaces the name being edited. Groups renders
 * the storage as group:set,set;group, so a single string assert covers both structure and order.
 * Most tests save and restart to prove what was written.
 */
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using StandIn;
using Xunit;

namespace ZendeTia.Tests
{
    /// <summary>Card groups and sets in the storage browser, opening a set, importing a text file.</summary>
    public class StorageTests : AppTest
    {
        static StorageBrowser Browser => AppSession.Find<StorageBrowser>("StorageBrowser");
        static TreeViewEx Tree => AppSession.Find<TreeViewEx>("TreeViewStorage");

        /// <summary>The storage as "group:set,set;group:...".</summary>
        static string Groups => string.Join(";", Browser.CardGroups.Select(g => g.Name + ":" + string.Join(",", g.CardSets.Select(s => s.Name))));

        internal static void Click(string name) => Input.Click(AppSession.Find<ButtonBase>(name));

        /// <summary>A click on a menu item or another button known by its text.</summary>
        internal static void Choose(string text) =>
            Input.Click(Host.All().OfType<ButtonBase>().First(b => Host.IsVisible(b) && b.Content as string == text));

        /// <summary>A click on the header of the tree item with that name.</summary>
        internal static void ClickItem(string name) =>
            Input.Click((UIElement)VisualTreeHelper.GetParent(Host.All().OfType<TextBox>().First(t => Host.IsVisible(t) && t.Text == name)));

        internal static void NewItem(string menuText)
        {
            Click("BtnNew");
            Choose(menuText);
        }

        /// <summary>Ctrl+A and typing in the name being edited, then the key that ends the edit (if any).</summary>
        static void TypeName(string text, Key? end = null)
        {
            // The text is typed into whatever FocusManager reports as focused, so a name edit must
            // already be active when this is called.
            Input.PressKey(null, Key.A, ModifierKeys.Control);
            Input.Type((Control)FocusManager.GetFocusedElement(), text);
            if (end != null) Input.PressKey(null, end.Value);
        }

        [Fact]
        public void GroupsAndSetsAreCreatedRenamedDeletedAndKeptAfterARestart()
        {
            AppSession.StartFresh();

            NewItem("New Card Group");
            // F2 on the tree renames the new group, and Enter keeps Languages.
            Input.PressKey(Tree, Key.F2);
            TypeName("Languages", Key.Enter);
            NewItem("New Card Set");
            Click("BtnRename");
            // Esc ends the set's rename without keeping Nouns, as the next assert shows.
            TypeName("Nouns", Key.Escape);
            Assert.Equal("Languages:New Card Set", Groups);
            Input.PressKey(Tree, Key.F2);
            // With no end key, the Verbs edit is committed by the next action, which creates a
            // second group.
            TypeName("Verbs");
            NewItem("New Card Group");
            Assert.Equal("Languages:Verbs;New Card Group:", Groups);
            // BtnDelete removes the selected, empty second group; a single message is expected
            // across the whole run, and only Languages:Verbs is saved.
            Click("BtnDelete");
            Click("BtnSave");

            Assert.Single(Host.Messages);
            AppSession.Restart();
            Assert.Equal("Languages:Verbs", Groups);
        }

        /// <summary>
        /// OK removes the group together with its set; Cancel keeps both; while renaming, Delete is
        /// expected to go to the name text and show no confirmation.
        /// </summary>
        [Theory]
        [InlineData(MessageBoxResult.OK, false, "")]
        [InlineData(MessageBoxResult.Cancel, false, "New Card Group:New Card Set")]
        [InlineData(MessageBoxResult.OK, true, "New Card Group:New Card Set")]
        public void TheDeleteKeyRemovesTheSelectedGroupOnlyAfterConfirmationAndNotWhileRenaming(MessageBoxResult answer, bool renaming, string left)
        {
            AppSession.StartFresh();
            NewItem("New Card Group");
            NewItem("New Card Set");
            ClickItem("New Card Group");
            if (renaming) Input.PressKey(Tree, Key.F2);

            Input.AnswerMessageBox(answer);
            // While renaming, the key is sent with no target instead of to the tree.
            Input.PressKey(renaming ? null : Tree, Key.Delete);

            Assert.Equal(renaming ? 0 : 1, Host.Messages.Count);
            Assert.Equal(left, Groups);
        }

        [Fact]
        public void SavingClearsTheDirtyFlagsSoTheNextChangeIsSavedToo()
        {
            AppSession.StartFresh();
            NewItem("New Card Group");
            NewItem("New Card Set");
            var set = (CardSet)Tree.SelectedItem;
            // A new set marks itself, its group and the storage dirty and is listed in
            // ModifiedItemsContainer; saving has to clear all of these so that the rename that
            // follows is seen as a new change.
            Assert.True(set.IsDirty && set.CardGroup.IsDirty && Storage.IsDirty);
            Assert.Contains(set, ModifiedItemsContainer.Items);

            Click("BtnSave");
            Assert.False(set.IsDirty || set.CardGroup.IsDirty || Storage.IsDirty);
            Assert.Empty(ModifiedItemsContainer.Items);
            Click("BtnRename");
            TypeName("Second", Key.Enter);
            Assert.True(set.IsDirty && Storage.IsDirty);
            Click("BtnSave");

            AppSession.Restart();
            Assert.Equal("New Card Group:Second", Groups);
        }

        [Fact]
        public void ASetAddedToAGroupWhoseSetsWereNotReadYetIsThereOnce()
        {
            // The group is built from XML holding one set, and AddCardSet is called before
            // CardSets is read; the result must be Verbs plus the one new set, which has no name
            // attribute and reads as null.
            var group = new CardGroup(XElement.Parse("<CardGroup name='Spanish'><CardSet name='Verbs' /></CardGroup>"));

            var added = group.AddCardSet();

            Assert.Equal(new[] { "Verbs", null }, group.CardSets.Select(s => s.StorageElement.Attribute("name")?.Value));
            Assert.Same(added, group.CardSets.Last());
        }

        [Fact]
        public void ClickingASetShowsItsCardsAndClickingAGroupThePlaceholder()
        {
            AppSession.StartFresh();
            // Writes the storage file directly: Spanish with an empty set and a set holding a card
            // and a Card element, and both elements are expected to count as cards.
            using (var file = Storage.MainStorage.OpenFileForWriting("frc.mp3"))
            using (var writer = new StreamWriter(file))
                writer.Write("<Storage><CardGroup name='Spanish'><CardSet name='Empty' /><CardSet name='Verbs'><card /><Card /></CardSet></CardGroup></Storage>");
            AppSession.Restart();

            ClickItem("Verbs");
            var list = AppSession.Find<CardThumbnailListBox>("ListBoxCardThumbnails");
            var cards = list.ItemsSource.Cast<Card>().ToList();
            Assert.Equal(2, cards.Count);
            // The first card is selected when a set opens, and the title bar shows the set's name.
            Assert.Same(cards[0], list.SelectedItem);
            Assert.Equal("Verbs", AppSession.Find<TextBlock>("TxtBlockTitlebarLabel").Text);

            // A group has no cards to show, so the placeholder replaces the thumbnail list.
            ClickItem("Spanish");
            Assert.True(Host.IsVisible(AppSession.Find<TextBlock>("CardSetPlaceholder")));
            Assert.False(Host.IsVisible(list));
        }

        [Fact]
        public void ImportingATextFileOnASetAddsItsQuestionsAndAnswersAsCardsThenCloses()
        {
            AppSession.StartFresh();
            NewItem("New Card Group");
            NewItem("New Card Set");
            var path = Path.Combine(AppSession.Documents, "cards.txt");
            // As the asserts show, the first line makes no card, a line starting with -- begins a
            // card whose trimmed rest is the front, a leading "a " starts the back, and later
            // lines are joined to the back with newlines, so the lone a stays as text: amar\na.
            File.WriteAllText(path, "Spanish verbs\n-- to be\na ser\nestar\n--to have\ntener\n--to love\namar\na\n");

            ClickItem("New Card Group");
            Click("BtnImport");
            // Importing on a group is refused with a message before any file is picked.
            Assert.Equal("Wona!: Can only import on Card Sets", Host.Messages.Single());
            ClickItem("New Card Set");
            Input.PickFile(path);
            Click("BtnImport");

            Assert.StartsWith("Ola!: Import successful.", Host.Messages.Last());
            // A successful import leaves the app no longer running, which is why the test
            // restarts.
            Assert.False(Host.IsRunning);
            AppSession.Restart();
            var cards = Browser.CardGroups.Single().CardSets.Single().Cards;
            // Lists each card's front and then its back, with the text pieces of a face joined by
            // |.
            string[] Faces() => cards.SelectMany(c => new[] { true, false }.Select(front => string.Join("|", Storage.GetCardFaceText(c.storage, front)))).ToArray();
            Assert.Equal(new[] { "to be", "ser\nestar", "to have", "tener", "to love", "amar\na" }, Faces());

            // one face of each imported card edited and saved: the other face keeps its text, once
            ClickItem("New Card Set");
            Input.Click(AppSession.Find<Border>("CardFrontPane"));
            // An image dropped on the first card's front must not replace its text, and the second
            // card's back gains a second text box, so it reads tener|tengo.
            Input.DropFiles(AppSession.Find<CardFaceDesigner>("DesignerFront"), FaceTests.WriteFile("image.png", FaceTests.Png(20, 10)));
            Input.Click((UIElement)AppSession.Find<CardThumbnailListBox>("ListBoxCardThumbnails").ItemContainerGenerator.ContainerFromIndex(1));
            Input.Click(AppSession.Find<Border>("CardBackFacePane"));
            FaceTests.InsertTextBox("tengo");
            Click("BtnSave");
            AppSession.Restart();
            cards = Browser.CardGroups.Single().CardSets.Single().Cards;
            Assert.Equal(new[] { "to be", "ser\nestar", "to have", "tener|tengo", "to love", "amar\na" }, Faces());
            // Exactly one front image asset shows that saving did not duplicate the dropped image.
            Assert.Single(cards[0].storage.Elements("SideAsset"), a => (string)a.Attribute("Type") == "Image" && (string)a.Attribute("Side") == "Front");
        }
    }
}
