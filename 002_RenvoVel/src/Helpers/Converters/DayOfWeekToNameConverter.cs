/*
 * WPF one-way value converter that turns a single day flag into a localized day name. The lookup
 * table is built once for each converter instance, so the resource strings are read when the
 * converter is created, not on each binding update.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Windows.Data;

namespace RenvoVel.Helpers.Converters {
    // класс, который преобразовывает значение в Menu_DaysToselect_DataGrid_ColumnNameDay (.xaml)
    public sealed class DayOfWeekToNameConverter : IValueConverter {
        /// <summary>
        /// Each Id is one bit, from 1 up to 64, paired in order with the resource keys Dict_Day_1
        /// to Dict_Day_7. For example, Id 4 pairs with Dict_Day_3.
        /// </summary>
        private JArray _days = new JArray() { JObject.FromObject(new { Id = 1, Name = ResourcesHelper.Get("Dict_Day_1") }), JObject.FromObject(new { Id = 2, Name = ResourcesHelper.Get("Dict_Day_2") }), JObject.FromObject(new { Id = 4, Name = ResourcesHelper.Get("Dict_Day_3") }), JObject.FromObject(new { Id = 8, Name = ResourcesHelper.Get("Dict_Day_4") }), JObject.FromObject(new { Id = 16, Name = ResourcesHelper.Get("Dict_Day_5") }), JObject.FromObject(new { Id = 32, Name = ResourcesHelper.Get("Dict_Day_6") }), JObject.FromObject(new { Id = 64, Name = ResourcesHelper.Get("Dict_Day_7") }) };
        
        public object Convert(
            object value, 
            Type targetType, 
            object parameter, 
            System.Globalization.CultureInfo culture) {
            // An exact Id match is required. A value such as 3 (two bits set) or a non-int value
            // gives null. The result is the Name JToken, not a plain string.
            return value is int ? _days.Where(x => (int)x["Id"] == (int)value).Select(x => x["Name"]).FirstOrDefault() : null;
        }

        public object ConvertBack(
            object value, 
            Type targetType,
            object parameter, 
            System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
