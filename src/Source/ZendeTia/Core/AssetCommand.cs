/*
 * Base for commands that act on one element of a card face designer. A subclass supplies
 * OnExecute, while this class reports the command as runnable only once both Designer and Element
 * are set. It also tells bound controls to re-query that state whenever Element changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZendeTia
{
    public abstract class AssetCommand : ICommand
    {
        #region Fields

        private FrameworkElement _element;
        private EventHandler _canExecuteChanged;

        #endregion

        #region Properties

        public CardFaceDesigner Designer { get; set; }
        /// <summary>
        /// Raises CanExecuteChanged only on a real change, so assigning the same element again
        /// fires nothing.
        /// </summary>
        public FrameworkElement Element
        {
            get
            {
                return _element;
            }
            set
            {
                if (_element != value)
                {
                    _element = value;

                    if (_canExecuteChanged != null)
                    {
                        _canExecuteChanged(this, new EventArgs());
                    }
                }
            }
        }

        #endregion

        #region Methods

        protected abstract void OnExecute(object parameter);

        #endregion

        #region ICommand Members

        /// <summary>
        /// Designer is not watched, so setting it alone does not raise CanExecuteChanged.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return Designer != null && Element != null;
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                _canExecuteChanged += value;
            }
            remove
            {
                _canExecuteChanged -= value;
            }
        }

        public void Execute(object parameter)
        {
            OnExecute(parameter);
        }

        #endregion

    }
}
