/*
 * Builds the game system info pages of test mode. TestModePageGameSystemInfo1 is the first page
 * and shows the software version, keychip ID and main board ID. TestModePageGameSystemInfo2 shows
 * the option image entries for each delivered option page. Both titles use a total of
 * TestModeOptionPageCount + 1. Page 1 resets the shared static page counter, and each page 2
 * creation reads that counter and then increments it. Because of this, page 1 must be created
 * before the option pages, and the option pages must be created in order.
 */
using AMDaemon;
using System;
using System.Linq;
using System.Text;
using UnityEngine;

namespace CardMaker.Common
{
    public class TestModePageGameSystemInfo1 : TestMode.TestModePage
    {
        enum ItemEnum
        {
            SoftVersion,
            KeychipID,
            MainID,
        }

        StringBuilder _stringBuilder = new StringBuilder();

        void set(TestMode.Item item, int index)
        {
            item.labelText.text = string.Empty;
            item.valueText.text = string.Empty;
        }

        protected override void onCreate()
        {
            base.onCreate();
            
            var deliveryPage = ContextBase<CommonContext>.Instance.AMManager.Delivery.TestModeOptionPageCount;
            // The title reads "1/N", where N is the option page count plus one, so with 2 option
            // pages it shows 1/3.
            _stringBuilder.AppendFormat("ゲームシステム情報 1/{0}", deliveryPage + 1);
            setTitleText(0, _stringBuilder.ToString());
            
            // Resets the counter so that the next option page starts from option index 0.
            TestModePageGameSystemInfo2.clearCurrentPage();
        }

        protected override void onUpdateItem(TestMode.Item item, int index)
        {
            base.onUpdateItem(item, index);

            // The item index is cast directly to ItemEnum, so rows 0, 1 and 2 show the version,
            // keychip ID and board ID.
            switch ((ItemEnum)index)
            {
                case ItemEnum.SoftVersion:
                    item.valueText.text = AppImage.CurrentVersion.ToString();
                    break;
                case ItemEnum.KeychipID:
                    item.valueText.text = AMDaemon.System.KeychipId.Value;
                    break;
                case ItemEnum.MainID:
                    item.valueText.text = AMDaemon.System.BoardId.Value;
                    break;
            }
        }
    }

    public class TestModePageGameSystemInfo2 : TestMode.TestModePage
    {
        /// <summary>
        /// Shared by all instances. It is the zero-based index of the option page the next instance
        /// will show.
        /// </summary>
        static int _currentPage = 0;

        StringBuilder _stringBuilder = new StringBuilder();

        public static void clearCurrentPage()
        {
            _currentPage = 0;
        }

        public static void addCurrentPage()
        {
            _currentPage++;
        }

        protected override void onCreate()
        {
            var delivery = ContextBase<CommonContext>.Instance.AMManager.Delivery;
            var deliveryPage = delivery.TestModeOptionPageCount;  
            var totalPage = deliveryPage + 1;
            // The counter is offset by 2 because page 1 takes the first title slot. For example,
            // with 2 option pages, the first instance shows 2/3 and the second shows 3/3.
            var currentPage = _currentPage + 2;
            _stringBuilder.AppendFormat("ゲームシステム情報 {0}/{1}", currentPage, totalPage);
            setTitleText(0, _stringBuilder.ToString());

            // Row 0 is used as a column header, which is why option entries are written starting
            // at row 1.
            _itemList[0].setLabel("データ名");
            _itemList[0].setValueString("日付");
            var optionInfoList = delivery.getTestModeOptionImageInfo(_currentPage);
            if (optionInfoList != null)
            {
                for (var i = 0; i < optionInfoList.Count; ++i)
                {
                    var itemIndex = i + 1;
                    // Entries that do not fit in the existing item rows are skipped.
                    if (itemIndex < _itemList.Count)
                    {
                        var info = optionInfoList[i];

                        _itemList[itemIndex].setLabel(info.Name);
                        _itemList[itemIndex].setValueString(info.CreationTime.ToString("yyyy/MM/dd"));
                    }
                }
            }

            // Only the last page drops left and right navigation. Earlier pages keep it so the
            // user can move on to the next page.
            var opType = (currentPage == totalPage) ? TestMode.OpType.UpDown : TestMode.OpType.UpDownLeftRight;
            changeOpType(opType);

            // Advances the counter after building this page, so the next instance shows the
            // following option page.
            addCurrentPage();
        }

        protected override void onPostCreate(GameObject prefab)
        {
            // Keeps the prefab passed in as _nextPagePrefab.
            _nextPagePrefab = prefab;
        }
    }
}
