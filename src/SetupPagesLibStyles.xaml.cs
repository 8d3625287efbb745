/*
 * Handles the configure button of a companion product. The clicked button's data context is
 * matched by checkbox text against the companion product list. The clicked product's secondary
 * sequence is then looked up by action name, loaded into the UI sequence, and followed by a move
 * to the next page.
 */
namespace SetupPagesLib
{
    using System.Windows;
    using System.Windows.Controls;
    using WixInstallBA;
    using WixInstallBA = global::WixInstallBA;

    /// <summary>
    /// Interaction logic for SetupPagesLibStyles.xaml
    /// </summary>
    public partial class SetupPagesLibStyles : ResourceDictionary
    {
        public void Button_ClickConfigureSelectedProduct(object sender, System.Windows.RoutedEventArgs e)
        {
            Button bt = sender as Button;
            var bindingObject = bt.DataContext;
            CompanionProductViewModel returnedItem = bindingObject as CompanionProductViewModel;

            foreach (var item in WixInstallBA.WixInstallBA.SetupViewModel.CompanionProductsList)
            {
                // The first matching item ends the loop whichever branch runs, and only the
                // clicked product's own sequence name is used.
                if (item.CheckBoxContent != returnedItem.CheckBoxContent)
                {
                    continue;
                }
                if (string.IsNullOrEmpty(returnedItem.SecSeqName))
                {
                    break;
                }
                var obj = WixInstallBA.WixInstallBA.SetupModel.LayoutSettings.SecondarySequences.Find(scSeq => scSeq.Action == returnedItem.SecSeqName);
                if (obj == null)
                {
                    break;
                }
                WixInstallBA.WixInstallBA.SetupView.UpdateSecondaryProductUISequenceItems(obj);
                WixInstallBA.WixInstallBA.SetupView.ButtonClick_PageChangeNext(sender,e);
                break;
            }
        }
    }
}
