/*
 * Maps lowercase romanized district keys to district display names, held in one process-wide
 * instance, and answers prefix lookups against the keys. The private constructor fills the table
 * once and nothing changes it afterwards, so every caller of Instance reads the same data.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EasyTrackerDomainModel
{
    public sealed class DistrictDataSource
    {
        /// <summary>
        /// Created when the type is first used; the private constructor keeps any other instance
        /// from being made.
        /// </summary>
        static readonly DistrictDataSource _instance = new DistrictDataSource();
        private Dictionary<String, String> _districts;

        private DistrictDataSource()
        {
            _districts = new Dictionary<string, string>();
            _districts.Add("fengtai", "丰台区");
            _districts.Add("dongcheng", "东城区");
            _districts.Add("chaoyang", "朝阳区");
            _districts.Add("tongzhou", "通州区");
            _districts.Add("miyun", "密云县");
            _districts.Add("yanqing", "延庆县");
            _districts.Add("daxing", "大兴区");
            _districts.Add("pinggu", "平谷区");
            _districts.Add("huairou", "怀柔区");
            _districts.Add("fangshan", "房山区");
            _districts.Add("changping", "昌平区");
            _districts.Add("haidian", "海淀区");
            _districts.Add("shijingshan", "石景山区");
            _districts.Add("xicheng", "西城区");
            _districts.Add("mentougou", "门头沟区");
            _districts.Add("shunyi", "顺义区");
        }

        public static DistrictDataSource Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Returns the display names whose key starts with shortCap, matched case-sensitively. For
        /// example, "ch" yields the names for "chaoyang" and "changping", an empty string yields
        /// all sixteen, and null makes StartsWith throw.
        /// </summary>
        public IEnumerable<String> FetchByShortCap(String shortCap)
        {
            List<String> districts = new List<string>();
            var keys = _districts.Select(i => i.Key);
            var matchingKeys = from key in keys
                               where key.StartsWith(shortCap)
                               select key;
            foreach (var matchingKey in matchingKeys)
            {
                districts.Add(_districts[matchingKey]);
            }
            return districts;
        }
    }
}
