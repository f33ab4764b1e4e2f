/*
 * Selecting the row whose label reads "移行する" finishes with GoToSystemTest; every other row does
 * nothing.
 */
namespace CardMaker.Common.TestMode
{
    public class TestModePageSystemTest : TestModePage
    {
        protected override void onSelectItem( Item item , int index )
        {
            switch( item.labelText.text )
            {
            default:
                break;
            case "移行する":
                finish( Result.GoToSystemTest );
                break;
            }
        }
    }
}
