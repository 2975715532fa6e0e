/*
 * Builds StatsContainer assets in code. Each StatDescription is filled the way its serialized
 * fields would be, and the list is placed into the container's private m_stats field by
 * reflection.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EverClicker.Tests
{
    /// <summary>
    /// Builds stat assets the way the inspector fills them: a StatsContainer whose serialized
    /// m_stats list holds the descriptions.
    /// </summary>
    internal static class StatAssets
    {
        /// <summary>
        /// The dependents array is copied into a new list, so the description does not share the
        /// caller's array.
        /// </summary>
        public static StatDescription Stat(string a_name, StatDescription.StatType a_type, string a_value, params string[] a_dependents)
        {
            return new StatDescription
            {
                m_name = a_name,
                m_type = a_type,
                m_value = a_value,
                m_dependents = new List<string>(a_dependents),
            };
        }

        /// <summary>
        /// Works the same as Stat, except that the formula text goes into m_value and the rounding
        /// mode is set on top.
        /// </summary>
        public static StatDescription Formula(string a_name, StatDescription.StatType a_type, string a_formula,
            BigInteger.RoundingModeType a_round, params string[] a_dependents)
        {
            StatDescription stat = Stat(a_name, a_type, a_formula, a_dependents);
            stat.m_roundMode = a_round;
            return stat;
        }

        public static StatsContainer Container(string a_name, params StatDescription[] a_stats)
        {
            StatsContainer container = ScriptableObject.CreateInstance<StatsContainer>();
            container.name = a_name;
            GameRig.SetField(container, "m_stats", new List<StatDescription>(a_stats));
            return container;
        }
    }
}
