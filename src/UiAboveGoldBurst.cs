/*
 * Builds a pool of 100 copies of a template item under this transform and sends them out as a
 * burst. Burst starts a coroutine that takes one item per frame and launches it from the start
 * toward the end local position. Each item puts itself back in the queue when it arrives. Burst
 * also writes the last call's values into the serialized fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UiAboveGoldBurst : MonoBehaviour
{
    [SerializeField]
    private Vector3 startLocPos, endLocPos;

    [SerializeField]
    private int quantity = 10;
    [SerializeField]
    private UiAboveGoldBurstItem ins_item;
    public Queue<UiAboveGoldBurstItem> pool;

    public void Awake()
    {
        pool = new Queue<UiAboveGoldBurstItem>();
        for (int i = 0; i < 100; i++)
        {
            var ins = Instantiate(this.ins_item);
            ins.tr = ins.transform;
            ins.tr.SetParent(this.transform);
            ins.tr.localPosition = Vector3.zero;
            ins.tr.localScale = Vector3.one;

            ins.uiAboveGoldBurst = this;
            this.pool.Enqueue(ins);
            ins.gameObject.SetActive(false);
        }
        // The template is hidden once copied, so only pooled copies ever show.
        this.ins_item.gameObject.SetActive(false);
    }

    public void Burst(int _quantity, Vector3 _startLocPos, Vector3 _endLocPos)
    {
        this.quantity = _quantity;
        this.startLocPos = _startLocPos;
        this.endLocPos = _endLocPos;

        StartCoroutine(this.IEnum_burst(_quantity, _startLocPos, _endLocPos));
    }
    private IEnumerator IEnum_burst(int _quantity, Vector3 _startLocPos, Vector3 _endLocPos)
    {
        for (int i = 0; i < _quantity; i++)
        {
            // Queue.Dequeue throws when the queue is empty, so at most the currently queued items
            // (100 at first) can fly at once.
            var item_ = pool.Dequeue();
            item_.Init(_startLocPos, _endLocPos);
            yield return null;
        }
    }
}
