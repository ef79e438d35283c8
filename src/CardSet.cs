/*
 * Wraps one XML element holding a set of cards and keeps an observable list of `Card` objects in
 * step with that element's child elements. The card list is built lazily on the first read of
 * `Cards`. `AddCard`, `InsertCard` and `RemoveCard` then change both the XML and the list
 * together. The set watches its own `IsDirty` changes. Dirty sets are kept in
 * `ModifiedItemsContainer` and mark their `CardGroup` dirty, while clean sets leave the container
 * and mark their loaded cards clean.
 */
using ZendeTia;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Xml.Linq;
using System.ComponentModel;
using System.Resources;
using System.Windows.Controls;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;

namespace ZendeTia
{
    public class CardSet : EditingBase, ISerialization
    {
        /// <summary>
        /// Becomes true once `Cards` has built the collections. `_writableCards` exists only after
        /// that first read, and the other members that touch it rely on it.
        /// </summary>
        private bool _isCardsLoaded = false;
        private bool _isLoaded = false;
        /// <summary>
        /// Read-only view over `_writableCards`, so callers see every add, insert and remove
        /// without being able to change the list themselves.
        /// </summary>
        private ReadOnlyObservableCollection<Card> _cards;
        private ObservableCollection<Card> _writableCards;
        private CardGroup _cardGroup;

        public CardSet(XElement element, CardGroup cardGroup) : base(element)
        {
            CardGroup = cardGroup;
            // Subscribing to its own notifications routes every `IsDirty` change through
            // `CardSet_PropertyChanged`.
            PropertyChanged += CardSet_PropertyChanged;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CardSet_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsDirty")
            {
                if (IsDirty)
                {
                    // The `Contains` check keeps a set that becomes dirty twice from being listed
                    // twice.
                    if (!ModifiedItemsContainer.Items.Contains(this))
                    {
                        ModifiedItemsContainer.Items.Add(this);
                    }
                    // Dirtiness spreads up to the group, but becoming clean does not clear the
                    // group.
                    CardGroup.IsDirty = true;
                }
                else
                {
                    if (ModifiedItemsContainer.Items.Contains(this))
                    {
                        ModifiedItemsContainer.Items.Remove(this);
                    }

                    // Cards exist only after `Cards` has been read, so a set that was never opened
                    // has no card flags to reset.
                    if (_writableCards != null)
                    {
                        foreach (var writableCard in _writableCards)
                        {
                            writableCard.IsDirty = false;
                        }
                    }
                }
            }
        }

        public CardGroup CardGroup
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._cardGroup; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { this._cardGroup = value; }
        }

        public bool IsLoaded
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._isLoaded; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                if (this._isLoaded != value)
                {
                    this._isLoaded = value;
                    NotifyPropertyChanged("IsLoaded");

                    // When a set is unloaded, the thumbnails on both faces of each card are
                    // dropped.
                    if (!IsLoaded)
                    {
                        foreach (Card card in _writableCards)
                        {
                            card.FrontFace.Thumbnail = null;
                            card.BackFace.Thumbnail = null;
                        }
                    }
                }
            }
        }

        public System.Collections.ObjectModel.ReadOnlyObservableCollection<Card> Cards
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // First access creates the empty writable list and its read-only wrapper, then
                // fills the list from storage. Later reads return the same instance.
                if (!this._isCardsLoaded)
                {
                    _writableCards = new System.Collections.ObjectModel.ObservableCollection<Card>();
                    this._cards = new System.Collections.ObjectModel.ReadOnlyObservableCollection<Card>(_writableCards);
                    Storage.LoadCards(base.StorageElement, this, _writableCards);
                    this._isCardsLoaded = true;
                }

                return this._cards;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveCard(Card card)
        {
            // The card's own storage is removed first, and then it leaves the visible list.
            card.Remove();
            this._writableCards.Remove(card);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnRemove()
        {
            // Detaches the set's element from its XML parent. Setting `IsDirty` to false then,
            // through the handler, takes the set out of `ModifiedItemsContainer`.
            base.StorageElement.Remove();
            this.IsDirty = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Save()
        {
            // Only the name attribute is written here, because card content already lives in child
            // elements.
            base.StorageElement.SetAttributeValue("name", this.Name);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Card AddCard()
        {
            XElement element = new XElement("card");

            // The element goes last among the set's children and the card goes last in the list,
            // so positions stay matched.
            this.StorageElement.Add(element);
            var card = new Card(element, this);
            this._writableCards.Add(card);
            IsDirty = true;

            return card;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void InsertCard(Card card, int destinationIndex, bool performUpdate = false)
        {
            // The same index is used for the XML and the list. For example, `destinationIndex` 0
            // puts the card first in both.
            card.MoveTo(StorageElement, destinationIndex, performUpdate);

            this._writableCards.Insert(destinationIndex, card);
            IsDirty = true;
        }
    }
}
