/*
 * Two WPF commands that forward card deletion and card creation to `App.Instance.MainContent`.
 * Delete is enabled only while `SelectedCards` is non-null, and it raises `CanExecuteChanged`
 * whenever a different list reference is assigned. It deletes whatever list is passed as the
 * command parameter. Add is always enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZendeTia;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using System.Resources;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;

namespace ZendeTia
{
    public class DeleteCardCommand : ICommand
    {
        private IList _selectedCards;

        public IList SelectedCards
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this._selectedCards; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set 
            {
                // This is a reference comparison, so adding items to the same list raises no
                // notification.
                if (this._selectedCards != value)
                {
                    this._selectedCards = value;

                    if (CanExecuteChanged != null)
                    {
                        CanExecuteChanged(this, new EventArgs());
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanExecute(object parameter)
        {
            // Only the stored selection matters here; the parameter is not consulted.
            return this.SelectedCards != null;
        }

        public event EventHandler CanExecuteChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute(object parameter)
        {
            // The parameter is cast with `as`, so a parameter that is not an `IList` is passed on
            // as null.
            App.Instance.MainContent.DeleteCards(parameter as IList);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DeleteCardCommand()
        {
        }
    }

    public class AddCardCommand : ICommand
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanExecute(object parameter)
        {
            // Add has no precondition, so it stays enabled at all times.
            return true;
        }

        public event EventHandler CanExecuteChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new EventArgs());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute(object parameter)
        {
            // No parameter is needed; `MainContent` decides where the new card goes.
            App.Instance.MainContent.AddCard();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AddCardCommand()
        {
        }
    }
}
