/*
 * Inspects the monitor layout, kept in a static list from ApiHelper.GetMonitorInfoList, to decide
 * whether a multi-monitor setup is a landscape or portrait arrangement and to compute a combined
 * work area. Each query loads the list on first use, and only Refresh replaces it afterwards.
 * IsValidLandscape and IsValidPortrait require at least two monitors. Portrait additionally
 * requires every monitor's top and bottom to match the first's. GetVegaPortraitWorkarea reads the
 * first two entries and does not load the list itself.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using BulletinBoard.ApiAccessor;

namespace BulletinBoard.Vega
{
    class VegaDisplay
    {

        private static List<MonitorInfo> _monitorInfoList = null;

        public static bool IsLandscape()
        {
            if (_monitorInfoList == null)
            {
                Refresh();
            }

            bool isLandscape = true;

            // A single monitor that is taller than wide makes the result false; a square monitor
            // counts as landscape.
            foreach (var monitor in _monitorInfoList)
            {
                Rect rect = monitor.monitor;
                if (rect.Width < rect.Height)
                {
                    isLandscape = false;
                }
            }
            return isLandscape;
        }

        public static bool IsValidLandscape()
        {
            bool isValid = true;
            if (_monitorInfoList == null)
            {
                Refresh();
            }

            if (!IsLandscape())
            {
                // Portrait なら未対応
                return false;
            }

            if (_monitorInfoList.Count < 2)
            {
                MyDebug.WriteLine("Not dual monitor [{0}]", _monitorInfoList.Count);
                return false;
            }

            return isValid;
        }

        public static bool IsValidPortrait()
        {
            bool isValid = true;
            if (_monitorInfoList == null)
            {
                Refresh();
            }

            if (IsLandscape())
            {
                // Landscape なら未対応
                return false;
            }

            if (_monitorInfoList.Count < 2)
            {
                MyDebug.WriteLine("Not dual monitor [{0}]", _monitorInfoList.Count);
                return false;
            }

            // Every monitor after the first is compared with monitor 0, and any mismatch in Top or
            // Bottom makes the result false.
            for (int i = 0; i < _monitorInfoList.Count; i++)
            {
                if (0 < i)
                {
                    Rect rect1 = _monitorInfoList[0].monitor;
                    Rect rect2 = _monitorInfoList[i].monitor;

                    if (rect2.Top != rect1.Top)
                    {
                        isValid = false;
                    }

                    if (rect2.Bottom != rect1.Bottom)
                    {
                        isValid = false;
                    }

                    MyDebug.WriteLine("IsValidPortrait [{0}] [{1}] valid [{2}]", rect1, rect2, isValid);
                }
            }
            return isValid;
        }

        public static Rect GetVegaPortraitWorkarea()
        {
            Rect rect1 = _monitorInfoList[0].work;
            Rect rect2 = _monitorInfoList[1].work;
            // The horizontal extent is the union of the two work areas and the vertical extent is
            // their overlap. For example, tops of 0 and 40 with bottoms of 1880 and 1900 give a
            // height from 40 to 1880.
            double left = Math.Min(rect1.Left, rect2.Left);
            double right = Math.Max(rect1.Right, rect2.Right);
            double top = Math.Max(rect1.Top, rect2.Top);
            double bottom = Math.Min(rect1.Bottom, rect2.Bottom);

            Rect workarea = new Rect(left, top, right - left, bottom - top);
            MyDebug.WriteLine("GetVegaPortraitWorkarea [{0}] display1 [{1}] display2 [{2}]", workarea, rect1, rect2);
            return workarea;
        }

        public static void Refresh()
        {
            // This replaces the cached list, so later queries see the new monitor layout.
            _monitorInfoList = ApiHelper.GetMonitorInfoList();
        }
    }
}
