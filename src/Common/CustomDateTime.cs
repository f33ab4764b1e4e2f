/*
 * Offers Now and Today moved by ShiftDays whole days, one static offset shared by every caller,
 * which may be negative.
 */
using System;

namespace CardMaker.Common
{
    //カスタム加算分をDateTime.Now等に適用
    public static class CustomDateTime
    {
        public static int ShiftDays { get; set; }

        public static DateTime Now
        { 
            get { return DateTime.Now.AddDays(ShiftDays); }
        }
        public static DateTime Today
        { 
            get { return DateTime.Today.AddDays(ShiftDays); }
        }
    }
}
