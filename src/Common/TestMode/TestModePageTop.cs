/*
 * Maps test-mode buttons onto the JVS test and service buttons, and runs the top menu page. The
 * page hides three support rows at initialisation. It fills other rows by matching their label
 * text, reusing TestModePagePrinter's helpers with PrinterInfo from Scene_TestMode.
 */
using UnityEngine;
using Input = UnityEngine.Input;

namespace CardMaker.Common.TestMode
{
    public class KariTestModeInput : TestModeInput
    {
        public bool getTriggerOn( TestModeButton button )
        {
            var action = getJvsButtonID(button);
            // Trigger reads a press edge, while getStateOn below reads the held state.
            return ContextBase<CommonContext>.Instance.AMManager.JVS.getTriggerOn( action );
        }

        public bool getStateOn( TestModeButton button)
        {
            var state = getJvsButtonID(button);
            return ContextBase<CommonContext>.Instance.AMManager.JVS.getRawState( state );
        }

        /// <summary>
        /// TestDecision shares the Test button and TestForward shares Service; any other value maps
        /// to Invalid.
        /// </summary>
        private AM.JVS.Button getJvsButtonID(TestModeButton button)
        {
            AM.JVS.Button jvsButton = AM.JVS.Button.Invalid;
            switch (button)
            {
                case TestModeButton.Test:
                    jvsButton = AM.JVS.Button.Test;
                    break;
                case TestModeButton.Service:
                    jvsButton = AM.JVS.Button.Service;
                    break;
                case TestModeButton.TestDecision:
                    jvsButton = AM.JVS.Button.Test;
                    break;
                case TestModeButton.TestForward:
                    jvsButton = AM.JVS.Button.Service;
                    break;
            }
            return jvsButton;
        }
    }


    public class TestModePageTop : TestModePage
    {
        private enum ItemEnum
        {
            /// <summary>
            /// Row indexes that onInitializeItem temporarily hides.
            /// </summary>
            Menu_MU3Support = 16,
            Menu_CHUSupport = 17,
            Menu_MAISupport = 18,
        }

        private Scene_TestMode scene_ = null;

        private void Awake()
        {
            // Set before base.Awake, so the input is already in place when the base runs.
            input = new KariTestModeInput();

            base.Awake();
        }

        private void Start()
        {
            scene_ = GameObject.Find( "Scene_TestMode" ).GetComponent<Scene_TestMode>();
        }

        protected override void onInitializeItem(Item item , int index)
        {
            base.onInitializeItem(item , index);

            switch ( (ItemEnum)index)
            {
                case ItemEnum.Menu_MU3Support:
                case ItemEnum.Menu_CHUSupport:
                case ItemEnum.Menu_MAISupport:
                    item.setState(Item.State.InvisibleTemp);
                    break;
            }
        }

        protected override void onUpdateItem( Item item , int index )
        {
            // Rows are matched on exact label text, including the leading full-width spaces, so
            // any label change must be mirrored here.
            switch( item.labelText.text)
            {
                case "\u3000配信サーバー設定":
                    // Shows whether this unit is the LAN install server or a client.
                    item.valueText.text = ( AMDaemon.LanInstall.IsServer ) ? "サーバー" : "クライアント";
                    break;

                case "\u3000プリンター状態":
                    TestModePagePrinter.setPrinterStatus( item , scene_.PrinterInfo );
                    break;

                case "\u3000\u3000カラーリボン":
                    TestModePagePrinter.setColorRibbonStatus( item , scene_.PrinterInfo );
                    break;

                case "\u3000\u3000ホロリボン":
                    TestModePagePrinter.setHoloRibbonStatus( item, scene_.PrinterInfo.status_ );
                    break;
            }
        }
    }
}
