/*
 * Shows the stored card groups and their card sets in a tree, and lets the user create, rename,
 * delete, import, back up, print and play them. Load pulls the groups from Storage into the
 * cardGroups collection bound to the tree, and Unload drops it again. The members that walk
 * cardGroups therefore need a Load to have run since the last Unload. Selection flows out through
 * SelectedCardSetChanged, raised after clicks, deletions, search hits and unloads. The text
 * importer turns a file of lines starting with -- into card XML under the selected set, then saves
 * storage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using System.Xml.Linq;

namespace ZendeTia
{
    public class StorageBrowser : UserControl
    {
        /// <summary>
        /// Carries the card set to show, or null, and whether the viewer should jump to that set's
        /// first card.
        /// </summary>
        public event EventHandler<SelectedCardSetChangedEventArgs> SelectedCardSetChanged;

        /// <summary>
        /// Bound as the tree's ItemsSource. Load replaces it and Unload sets it to null, so the
        /// accessors below throw if used between an Unload and the next Load.
        /// </summary>
        ObservableCollection<CardGroup> cardGroups;

        internal System.Windows.Controls.Grid LayoutRoot;
        internal System.Windows.Controls.Button BtnNew;
        internal System.Windows.Controls.Button BtnSave;
        internal System.Windows.Controls.Button BtnRename;
        internal System.Windows.Controls.Button BtnDelete;
        internal System.Windows.Controls.Button BtnImport;
        internal System.Windows.Controls.Button BtnBackup;
        internal System.Windows.Controls.Button btnPrint;
        internal System.Windows.Controls.Button BtnPlayAll;
        internal System.Windows.Controls.Button BtnPlaySelected;
        internal ZendeTia.TreeViewEx TreeViewStorage;
        private bool _contentLoaded;

        public StorageBrowser()
        {
            InitializeComponent();
            Load();
        }

        /// <summary>
        /// Resets only the per-group dirty flags; Storage.IsDirty is left as it is.
        /// </summary>
        public void ClearDirtyCardGroups()
        {
            foreach (var group in cardGroups)
            {
                group.IsDirty = false;
            }
        }

        /// <summary>
        /// Returns a new list copied from the bound collection, so callers can't add groups to the
        /// tree or remove them through it; the group objects themselves are shared.
        /// </summary>
        public List<CardGroup> CardGroups
        {
            get
            {
                List<CardGroup> list = new List<CardGroup>();

                foreach (var group in cardGroups)
                {
                    list.Add(group);
                }

                return list;
            }
        }

        void TreeViewStorage_KeyDown(object sender, KeyEventArgs e)
        {
            // While the selected node is being renamed inline, Delete is left to the text editor
            // and removes nothing.
            if (e.Key == Key.Delete)
            {
                var editing = TreeViewStorage.SelectedItem as EditingBase;
                if (editing == null || !editing.IsEditing)
                {
                    Delete();
                }
            }
        }

        /// <summary>
        /// Lists selected groups and selected sets in tree order, each group ahead of its own sets;
        /// a selected set is listed even when its group is selected too.
        /// </summary>
        IList GetAllSelectedItems()
        {
            var flatten = new List<EditingBase>();

            foreach (var group in cardGroups)
            {
                if (group.IsSelected)
                {
                    flatten.Add(group);
                }

                foreach (var set in group.CardSets)
                {
                    if (set.IsSelected)
                    {
                        // Keep track of all in case we need it for the delete
                        flatten.Add(set);
                    }
                }
            }

            return flatten;
        }

        private void Delete()
        {
            // Get the flattened set of selected items
            var flatten = GetAllSelectedItems();

            int count = flatten.Count;

            // With nothing selected, return before the prompt, so there is no confirmation and no
            // selection event.
            if (count <= 0)
            {
                return;
            }

            if (MessageBox.Show(
                "There are still some left! Do you want to delete those as well?", 
                "Hmm…",
                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // Delete what's selected
                for (int i = count; i > 0; i--)
                {
                    // As i runs from count down to 1, flatten.Count - i walks the indices from
                    // first to last; for example, count 3 gives 0, 1, 2. flatten is its own list,
                    // so removals from the tree don't shift it.
                    object o = flatten[flatten.Count - i];

                    if (o is CardSet)
                    {
                        var cardSet = (CardSet)o;
                        if (cardSet != null)
                        {
                            // Sets leave through their owning group's RemoveCardSet. If that group
                            // was also selected, it has already been taken out of cardGroups
                            // earlier in this pass, because groups come before their sets in the
                            // list.
                            cardSet.CardGroup.RemoveCardSet(cardSet);
                            continue;
                        }
                    }

                    if (o is CardGroup)
                    {
                        var cardGroup = (CardGroup)o;
                        if (cardGroup != null)
                        {
                            // The group is unlinked from the bound collection, notified through
                            // OnRemove, and Storage is flagged dirty.
                            cardGroups.Remove(cardGroup);
                            cardGroup.OnRemove();
                            Storage.IsDirty = true;
                        }
                    }
                }
            }

            // Runs whether or not the user confirmed: focus returns to the tree, and listeners get
            // the now-selected set, or null if the selection isn't a set.
            TreeViewStorage.Focus();
            RaiseSelectedCardSetChanged(TreeViewStorage.SelectedItem as CardSet, true);
        }

        /// <summary>
        /// Creates the group through Storage, appends it to the bound collection and selects it in
        /// the tree.
        /// </summary>
        private void New(string name)
        {
            var group = Storage.CreateCardGroup(name);

            cardGroups.Add(group);
            TreeViewStorage.SelectedItem = group;
        }

        /// <summary>
        /// Adds a set to the selected group, or to the group of the selected set; with neither
        /// selected it does nothing. The new set is found as the group's last set so that it can be
        /// selected.
        /// </summary>
        private void New()
        {
            var group = GetSelectedGroup();
            if (group == null)
            {
                return;
            }

            var set = group.AddCardSet();

            set.Name = "New Card Set";

            TreeViewStorage.SelectedItem = group.CardSets.Last();
        }

        void ImportCmi5(object sender, RoutedEventArgs e)
        {
            
        }

        void ExportCmi5(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Returns the currently selected card group
        /// </summary>
        private CardGroup GetSelectedGroup()
        {
            CardGroup group = TreeViewStorage.SelectedItem as CardGroup;
            if (group != null)
            {
                return group;
            }

            // A selected set stands for its owning group.
            CardSet set = TreeViewStorage.SelectedItem as CardSet;
            if (set != null)
            {
                return set.CardGroup;
            }

            return null;
        }

        void TreeViewStorage_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        public void RaiseSelectedCardSetChanged(CardSet cardSet, bool selectFirstCard)
        {
            if (SelectedCardSetChanged != null)
            {
                SelectedCardSetChanged(this, new SelectedCardSetChangedEventArgs() { CardSet = cardSet, SelectFirstCard = selectFirstCard });
            }
        }

        void CardSet_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked element's DataContext is the set it displays; listeners are told to show
            // that set's first card.
            RaiseSelectedCardSetChanged((sender as FrameworkElement).DataContext as CardSet, true);
        }

        void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            string[] items;

            // The set option is offered only when a group can be found from the selection, so
            // New() below always has one to add to.
            if (GetSelectedGroup() != null)
            {
                items = new string[] { "New Card Group", "New Card Set" };
            }
            else
            {
                items = new string[] { "New Card Group" };
            }

            var menu = new Menu();
            menu.ItemsSource = items;

            menu.Closed += (object o, EventArgs args) =>
                {
                    // Index 0 is the group entry and index 1 the set entry, which exists only when
                    // a group was found; a null index means the menu closed without a choice.
                    var index = ((Menu)o).SelectedIndex;
                    if (index == null)
                    {
                        return;
                    }

                    switch (index.Value)
                    {
                        case 0:
                            New("New Card Group");
                            break;
                        case 1:
                            New();
                            break;
                    }
                };

            menu.Show(new Point(6, 130));
        }

        void BtnRename_Click(object sender, RoutedEventArgs e)
        {
            // Starts inline rename of the selected node; the Delete-key handler checks IsEditing
            // to detect this state.
            TreeViewStorage.BeginEdit();
        }

        void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            Delete();
        }

        void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.Save( false );
        }

        void BtnBackup_Click(object sender, RoutedEventArgs e)
        {
            while (true)
            {
                var backup = new BackupRestore();

                // The backup window is shown only when Backup reports success.
                if (!backup.Backup())
                {
                    break;
                }

                backup.Show();
                break;
            }
        }

        void BtnImport_Click(object sender, RoutedEventArgs e)
        {
            // Imports only into a selected card set; a group or an empty selection just gets a
            // message.
            CardSet cardSet = TreeViewStorage.SelectedItem as CardSet;

            if (cardSet == null)
            {
                MessageBox.Show("Can only import on Card Sets", "Wona!", MessageBoxButton.OK);
                return;
            }

            // Pending edits are saved first. The import then appends to storage, saves it and
            // closes the main window.
            App.Instance.Save( false );

            using (FileStream stream = MainContent.BrowseForFile("Open a flash card file"))
            {
                // Without a stream, return without importing or closing.
                if ( stream == null )
                    return;

                ImportFile( stream, cardSet );
                MessageBox.Show("Import successful.\nApplication will now close.", "Ola!", MessageBoxButton.OK);
                Application.Current.MainWindow.Close();

            }
        }

        /// <summary>
        /// Reads the stream line by line. A line starting with -- opens a card whose question is
        /// the rest of that line, and each following line up to the next -- line or end of file
        /// becomes one answer paragraph. Lines before the first -- are skipped. Each card becomes a
        /// Card element with two SideAsset children, front then back, appended to the set's storage
        /// element.
        /// </summary>
        private void ImportFile( FileStream stream, CardSet cardSet )
        {
        	List<Card> cards = new List<Card>();

        	XElement cardSetElement = cardSet.StorageElement;

        	// A set without a storage element gets no cards, and storage isn't saved.
        	if (cardSetElement == null)
        	{
        		return;
        	}

			StreamReader reader = new StreamReader(stream);

			String rowString = String.Empty;

			rowString = reader.ReadLine();

			while (rowString != null)
			{
				// Example: "--  Capital of France?" gives the question "Capital of France?", with
				// the two dashes and the leading spaces removed.
				if (rowString.StartsWith("--"))
				{
					// Row containing the question
					rowString = rowString.Remove(0, 2).TrimStart(' ');

					XElement cardElement = XElement.Parse("<Card xml:space=\"preserve\" />");

					// The question is built as a one-paragraph RichTextBox because SaveTextAsset
					// takes a RichTextBox and writes its content into the SideAsset element.
					RichTextBox questionTextBox = new RichTextBox();
					questionTextBox.BorderThickness = new Thickness(0.0);
					questionTextBox.Background = new SolidColorBrush(Colors.Transparent);
					Run questionRun = new Run();
					questionRun.Text = rowString;
					Paragraph paragraph = new Paragraph();
					paragraph.Inlines.Add(questionRun);
					questionTextBox.Blocks.Add(paragraph);

					XElement frontSide = XElement.Parse("<SideAsset xml:space=\"preserve\" />");
					Storage.SaveTextAsset(frontSide, questionTextBox);
					cardElement.Add(frontSide);

					RichTextBox answerTextBox = new RichTextBox();
					answerTextBox.BorderThickness = new Thickness(0.0);
					answerTextBox.Background = new SolidColorBrush(Colors.Transparent);

					// Reading ahead here leaves rowString at the first answer line. If the next
					// line is already a question, the answer loop doesn't run and the back side
					// stays empty.
					rowString = reader.ReadLine();

					// Rows containing the answer, up to the next question
					while (rowString != null && !rowString.StartsWith("--"))
					{
						// "a Paris" becomes "Paris"; a line without the marker is kept whole, and
						// blank lines become empty paragraphs.
						if (rowString.StartsWith("a "))
						{
							rowString = rowString.Remove(0, 2).TrimStart(' ');
						}

						Run answerRun = new Run();
						answerRun.Text = rowString;
						paragraph = new Paragraph();
						paragraph.Inlines.Add(answerRun);
						answerTextBox.Blocks.Add(paragraph);

						try
						{
							rowString = reader.ReadLine();
						}
						catch
						{
							rowString = String.Empty;
						}
					}

					XElement backSide = XElement.Parse("<SideAsset xml:space=\"preserve\" />");
					Storage.SaveTextAsset(backSide, answerTextBox);
					cardElement.Add(backSide);
					// The card is attached only after both sides exist, so the front is always
					// first and the back second.
					cardSetElement.Add(cardElement);
				}
				else
				{
					rowString = reader.ReadLine();
				}

				// End of file after an answer block ends the loop. A -- line instead stays in
				// rowString and starts the next card on the next pass.
				if (rowString == null)
				{
					break;
				}
			}

			// Storage is saved once after all cards, even when the file held no -- lines.
			Storage.Save();
        }

		void btnPrint_Click(object sender, RoutedEventArgs e)
		{
			while (true)
			{
				var dlg = new PrintProgress();
				
				dlg.Show();
				// Prints what GetSelectedCardSets returns, where a selected group contributes all
				// of its sets.
				dlg.PrintCardSets(GetSelectedCardSets());
				break;
			}

		}

		void CardGroup_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			// Clicking a group clears the shown set without selecting any card.
			RaiseSelectedCardSetChanged( null, false );
		}

		void HandleImportBackup(object sender, RoutedEventArgs e)
		{
		    // Unloading first clears the tree and the shown set; HandleImportDone reloads once the
		    // import reports Done.
		    Unload();         
            BackupRestore backup = new BackupRestore();
            backup.Done +=new EventHandler<BackupRestoreArgs>(HandleImportDone);
            backup.ImportIsolatedStorage();
		}

        void HandleImportDone(object sender, BackupRestoreArgs e)
        {
            BackupRestore backup = (BackupRestore) sender;
            // Detaching the handler keeps it from running again for this BackupRestore instance.
            backup.Done -= new EventHandler<BackupRestoreArgs>(HandleImportDone);

            // the browser was unloaded for the import: load what the storage holds now, whether or not the import succeeded
            Load();
        }

		void HandleExportBackup(object sender, RoutedEventArgs e)
		{
            BackupRestore backup = new BackupRestore();
            backup.ExportIsolatedStorage();
		}

		void HandleUploadFtp(object sender, RoutedEventArgs e)
		{ 
			Load();
		}
			
		void HandleDownloadFtp(object sender, RoutedEventArgs e)
		{
			Unload();
		}


        public void Load()
        {
            // Builds a fresh collection from Storage.Load and binds it, then resets the
            // modified-items list and the dirty flag because the tree now reflects storage.
            cardGroups = new ObservableCollection<CardGroup>(Storage.Load());

            TreeViewStorage.ItemsSource = cardGroups;
            ModifiedItemsContainer.Items.Clear();
            Storage.IsDirty = false;
        }

        public void Unload()
        {
            // Listeners are told to show nothing before the groups they may still reference are
            // dropped.
            RaiseSelectedCardSetChanged(null, false);

            TreeViewStorage.ItemsSource = null;
            cardGroups = null;
            ModifiedItemsContainer.Items.Clear();
            Storage.IsDirty = false;
        }

        public void SelectSearchResult( SearchResult result )
        {
            // Shows the hit's set without jumping to its first card, then selects the matching
            // card in the thumbnail list.
            RaiseSelectedCardSetChanged(result.CardSet, false);

            var thumbnails = ZendeTia.App.Instance.MainContent.ThumbnailList;
            thumbnails.SelectedCard = result.Card;
        }

        void BtnPlayAll_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.MainContent.StartPlay(MainContent.PlayMode.All);
        }

        void BtnPlaySelected_Click(object sender, RoutedEventArgs e)
        {
            App.Instance.MainContent.StartPlay(MainContent.PlayMode.Selected);
        }

        public List<CardSet> GetSelectedCardSets()
        {
            List<CardSet> list = new List<CardSet>();
            foreach (var group in cardGroups)
            {
                foreach (var set in group.CardSets)
                {
                    // A set is included when its own node or its group's node is selected, and it
                    // is added once at most.
                    if ( group.IsSelected || set.IsSelected )
                    {
                        list.Add(set);
                    }
                }
            }

            return list;
        }

        public List<CardSet> GetAllCardSets()
        {
            List<CardSet> list = new List<CardSet>();
            foreach (var group in cardGroups)
            {
                foreach (var set in group.CardSets)
                {
                    list.Add(set);
                }
            }

            return list;
        }

        public int TotalCardCount
        {
            get
            {
                int count = 0;
                foreach (var group in cardGroups)
                {
                    foreach (var set in group.CardSets)
                    {
                        // Sums Cards.Count() over every set of every loaded group.
                        count += set.Cards.Count();
                    }
                }

                return count;
            }
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/ZendeTia;component/StorageBrowser.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.BtnNew = ((System.Windows.Controls.Button)(this.FindName("BtnNew")));
            this.BtnSave = ((System.Windows.Controls.Button)(this.FindName("BtnSave")));
            this.BtnRename = ((System.Windows.Controls.Button)(this.FindName("BtnRename")));
            this.BtnDelete = ((System.Windows.Controls.Button)(this.FindName("BtnDelete")));
            this.BtnImport = ((System.Windows.Controls.Button)(this.FindName("BtnImport")));
            this.BtnBackup = ((System.Windows.Controls.Button)(this.FindName("BtnBackup")));
            this.btnPrint = ((System.Windows.Controls.Button)(this.FindName("btnPrint")));
            this.BtnPlayAll = ((System.Windows.Controls.Button)(this.FindName("BtnPlayAll")));
            this.BtnPlaySelected = ((System.Windows.Controls.Button)(this.FindName("BtnPlaySelected")));
            this.TreeViewStorage = ((ZendeTia.TreeViewEx)(this.FindName("TreeViewStorage")));
        }
    }
}
