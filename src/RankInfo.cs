/*
 * Holds the list of rank entries, each with a name, icon, minimum level and KDR, plus exp, gold
 * and score values.
 */
using System.Collections.Generic;
using UnityEngine;

public class RankInfo : MonoBehaviour
{
    [System.Serializable]
    public class Info
    {
        public JLang.Data name;
        public Sprite icon;
        public int minLv;
        public float minKDR;
        public float exp;
        public float gold;
        public float score;
    }

    public List<Info> infos;
}
