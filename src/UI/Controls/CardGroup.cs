/*
 * Wraps one XML element whose CardSet child elements become CardSet objects, created lazily the
 * first time CardSets is read. Adding or removing a set changes both the collection and the XML,
 * then marks the group dirty. The IsDirty handler keeps the group in ModifiedItemsContainer while
 * it is dirty. When the flag clears, the handler takes the group out and clears the flag of every
 * loaded set. Save writes only the group's name attribute.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.Xml.XPath;

namespace ZendeTia
{
    // wraps a container of xml for a group of card sets
    public class CardGroup : EditingBase, ISerialization
    {
        private ObservableCollection<CardSet> _cardSets;
        private bool _filled;
        private ReadOnlyObservableCollection<CardSet> _cardSetsReadOnly;
        public CardGroup(XElement element) : base(element)
        {
            _cardSets = new ObservableCollection<CardSet>();
            _cardSetsReadOnly = new ReadOnlyObservableCollection<CardSet>(_cardSets);
            // Subscribing in the constructor means each IsDirty change raised after construction,
            // including those from AddCardSet, RemoveCardSet and OnRemove, reaches
            // ThisPropertyChanged.
            PropertyChanged += ThisPropertyChanged;
        }
        private void ThisPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDirty")
            {
                if (IsDirty)
                {
                    ModifiedItemsContainer.Items.Add(this);
                }
                else
                {
                    if (ModifiedItemsContainer.Items.Contains(this))
                        ModifiedItemsContainer.Items.Remove(this);
                    // Loops over the field rather than the CardSets property, so clearing the flag
                    // never starts the lazy load from XML.
                    foreach (var set in _cardSetsReadOnly) set.IsDirty = false;
                }
            }
        }
        public ReadOnlyObservableCollection<CardSet> CardSets
        {
            get
            {
                // The fill runs once; XPathSelectElements("CardSet") picks the direct child
                // elements named CardSet, in document order.
                if(!_filled)
                {
                    _cardSetsReadOnly = new ReadOnlyObservableCollection<CardSet>(_cardSets);
                    foreach(XElement set in StorageElement.XPathSelectElements("CardSet"))
                    {
                        CardSet newSet = new CardSet(set, this);
                        _cardSets.Add(newSet);
                    }
                    _filled = true;
                }
                return _cardSetsReadOnly;
            }
        }
        public CardSet AddCardSet()
        {
            ReadOnlyObservableCollection<CardSet> cardSets = CardSets; // the sets in the xml are read before the new one joins it
            XElement newSetElement = new XElement("CardSet");
            StorageElement.Add(newSetElement);
            CardSet cardSet = new CardSet(newSetElement, this);
            // Because the fill already ran above, this is the only CardSet wrapping newSetElement;
            // had the lazy fill first run after StorageElement.Add, that element would be wrapped
            // a second time.
            _cardSets.Add(cardSet);
            IsDirty = true;
            return cardSet;
        }
        public void RemoveCardSet(CardSet cardSet)
        {
            _cardSets.Remove(cardSet);
            cardSet.OnRemove();
            IsDirty = true;
        }
        public void OnRemove()
        {
            // Detaches the group's element from its parent XML; clearing IsDirty afterwards takes
            // the group out of ModifiedItemsContainer through ThisPropertyChanged.
            StorageElement.Remove();
            IsDirty = false;
        }
        public void Save()
        {
            StorageElement.SetAttributeValue("name", Name);
        }
    }
}
