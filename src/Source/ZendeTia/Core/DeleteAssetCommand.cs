/*
 * Command that removes its current element from the designer when executed.
 */
using System.Windows;
using System.Windows.Controls;

namespace ZendeTia
{
    public class DeleteAssetCommand : AssetCommand
    {
        protected override void OnExecute(object parameter)
        {
            Designer.RemoveElement(this.Element);
        }
    }
}
