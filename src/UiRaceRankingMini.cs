/*
 * Shows a mini ranking of race players, ordered by the x position of their controllables. ToggleOn
 * takes the controllable list from GameManager and must run before Update_, which rebuilds one row
 * per controllable. LateUpdate reorders the rows every 0.3s.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class UiRaceRankingMini : MonoBehaviour {
    public static UiRaceRankingMini ins;

    public class Li
    {
        public Controllable ctrl;
        public Transform rootTr;
        public Text txt_name;
    }

    [SerializeField] private GameObject pLi;
    [SerializeField] private Transform liRoot;

    List<Li> lis = new List<Li>();

    List<Controllable> exposedCtrls;

    private void Awake()
    {
        liRoot.gameObject.SetActive(false);
        pLi.SetActive(false);
        
        ins = this;

    }

    public void ToggleOn(){
        liRoot.gameObject.SetActive(true);
        enabled = true;
        // The list is taken once here; controllables added later appear only after another
        // ToggleOn.
        exposedCtrls = GameManager.ins.GetCtrls();
    }

    public void ToggleOff() {
        liRoot.gameObject.SetActive(false);
        enabled = false; 
    }

    public void Update_() {
        for (int i = 0; i < lis.Count; i++)
        {
            Destroy(lis[i].rootTr.gameObject);
        }
        lis.Clear();

        for (int i = 0; i < exposedCtrls.Count; i++)
        {
            var ctrl = exposedCtrls[i];

            var go = Instantiate(pLi);
            go.SetActive(true);
            var rootTr= go.AttachTo(liRoot, Vector2.zero);
            

            var li = new Li()
            {
                ctrl = ctrl,
                rootTr = rootTr,
                txt_name = rootTr.Find("txt_name").GetComponent<Text>(),
            };
            
            // A row whose view has no owner keeps the prefab's name text.
            if (ctrl.pView.owner != null) { 
                li.txt_name.text= ctrl.pView.owner.NickName;
            }


            lis.Add(li);
        }
    }

    float t=0;
    private void LateUpdate()
    {
        t+= Time.deltaTime;
        if (t < 0.3f) {
            return;
        }
        t = 0;

        // Each row whose x is greater than every earlier row's moves to the top. For example, with
        // x values 5, 10 and 3, row 0 moves up and then row 1, giving the order row1, row0, row2.
        float pos = float.MinValue;
        for (int i = 0; i < lis.Count; i++)
        {
            if (lis[i].ctrl.tr.position.x > pos) {
                pos = lis[i].ctrl.tr.position.x;
                lis[i].rootTr.SetAsFirstSibling();
            }
        }
    }
}
