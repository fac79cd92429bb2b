/*
 * Static singleton that holds integer-keyed coupons, each storing a skin id that defaults to -1.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeField]
public class Coupon {
    public int skinId = -1;
}

public class CouponManager : MonoBehaviour {
    public static CouponManager ins;
    public Dictionary<int, Coupon> coupons;
    private void Awake() {
        ins = this;
    }

    public void TryCoupon() {
    }
}
