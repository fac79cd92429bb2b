/*
 * Abstract base for the steps of a quest. Each step has a title, a description and a list of
 * dialogue lines. Five nested step kinds derive from it: Kill, Gather, MoveTo, TalkTo and SendTo.
 * Each kind holds its own list of Data entries that describe what the step targets.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

public abstract class QuestStep
{
    public JLang.Data title;
    public JLang.LongData description;

    public List<JLang.LongData> dials;

    //스텝 이벤트

    #region step

    public class Kill : QuestStep
    {
        /// <summary>
        /// A Kill step may list several targets, each pairing an actor with a minimum level and a
        /// target count.
        /// </summary>
        public List<Data> datas;
        public class Data
        {
            public Actor actor;
            public int minLv;
            public int targetCnt;
            public bool isShowMark;
        }
    }

    public class Gather : QuestStep
    {
        public List<Data> datas;
        public class Data
        {
            public Thing thing;
            public int minLv;
            public int targetCnt;
        }
    }

    public class MoveTo : QuestStep
    {
        /// <summary>
        /// A MoveTo entry names a stage and a Transform, with a float radius around it.
        /// </summary>
        public List<Data> datas;

        public class Data
        {
            public Stage stage;
            public Transform tr;
            public float radius;
            public bool showPosMark;
        }
    }

    public class TalkTo : QuestStep
    {
        public List<Data> datas;

        public class Data
        {
            public Stage stage;
            public string actorName;
            public List<JLang.LongData> dials;
        }
    }

    public class SendTo : QuestStep
    {
        /// <summary>
        /// A SendTo entry combines a destination name with the thing to send, its minimum level and
        /// its count.
        /// </summary>
        public List<Data> datas;

        public class Data
        {
            public Stage stage;
            public string to;
            public Thing thing;
            public int minLv;
            public int targetCnt;
        }
    }

    #endregion step


}
