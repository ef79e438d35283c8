/*
 * Carries the data for a card set change: the card set that became selected and whether the
 * receiver should also select its first card.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using Telerik.Windows;
using System.Windows.Browser;

namespace ZendeTia
{
    public class SelectedCardSetChangedEventArgs : EventArgs
    {
        CardSet cardSet;
        public CardSet CardSet
        {
            get
            {
                return cardSet;
            }
            set
            {
                cardSet = value;
            }
        }
        /// <summary>
        /// Defaults to false until a sender sets it; CardSet likewise starts out null.
        /// </summary>
        bool selectFirstCard;
        public bool SelectFirstCard
        {
            get
            {
                return selectFirstCard;
            }
            set
            {
                selectFirstCard = value;
            }
        }
    }
}
