/*
 * Runs a networked AI creature. On the owning client, coroutines pick targets, walk nav-mesh paths
 * and trigger attacks, and Update turns the resulting move and look inputs into animator
 * parameters and rigidbody velocity. On other clients the creature follows poses received in
 * OnPhotonSerializeView. Spawn and respawn both pass through OnSpawned, which sets physics by
 * ownership, reloads stats and restarts the wander and target-finding loops; those loops start one
 * another by name. Hit points change in OnHit and spread through Rpc_syncHp, which runs OnDie on
 * each client once hp reaches zero.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Sirenix.OdinInspector;
public class PawnCreature : Pawn {
    [System.Serializable]
    public class Attack { public string ani; public float attackDist, moveSpeedFactor, lookSpeedFactor, chance, dmg, knockBack, rayDelay, endDelay, rayEndDelay, rayDist, rayRadius; public Vector3 rayOriginOffset; public Transform firePos; public Shot p_shot; public BuffS buffS; }
    [SerializeField] Detector.Mode detectMode;
    [SerializeField] Attack[] attacks;

    bool isMoveToOn, isLookAtTarget, isOnAir, movedByRMotion;
    /// <summary>
    /// t gathers frame time so input is applied in 0.03 s ticks.
    /// </summary>
    float t_afterOnAir, lastVelYOnAir, startRot, jumpTime, lookX, velY, posY, moveSpeedFactor = 1, lookSpeedFactor = 1, t = 0, speedMulti, hpMulti;
    int attackCnt;
    float t_animUpdate = 0;
    /// <summary>
    /// Interpolation progress on remote clients. It is reset to 0 on each received update and grows
    /// by 0.15 per frame, so about seven frames reach the received pose (0.15 × 7 = 1.05, and Lerp
    /// clamps above 1).
    /// </summary>
    float fraction = 1;
    Vector2 moveInput, lookInput;
    Vector3 posSmoothDamp;
    Quaternion tempRot;
    /// <summary>
    /// Probability that a hit taken while a target is already held switches the target to the
    /// attacker.
    /// </summary>
    [SerializeField] float chanceToTargetAttacker = 0.5f;
    /// <summary>
    /// target can be any Actor, such as a relic. targetCtrl is set only when the target is a
    /// Controllable and is used for dead checks.
    /// </summary>
    public Actor target; public Controllable targetCtrl;
    RaycastHit hit;
    NavMeshHit navHit;
    Transform platformTr, lastPlatformTr;
    PlatformMoving movingPlatform;
    NavMeshPath nPath;
    State aiState;
    StatS power;

    /// <summary>
    /// The stage multipliers must be read before OnSpawned, because OnSSetted scales hp by hpMulti.
    /// </summary>
    protected override void Start() {
        s.l = (int)pView.instantiationData[0];
        speedMulti = Stage.ins.creatureSpeedMulti; hpMulti = Stage.ins.creatureHpMutil;
        nPath = new NavMeshPath();
        latestCorrectRot = tr.rotation; onUpdateRot = tr.rotation;
        OnSpawned();
    }
    /// <summary>
    /// The owner's Update unparents body from this transform, so body is destroyed separately.
    /// </summary>
    public override void OnDestroy() {
        GameManager.ins.OnCtrlDestroyed(this);
        if (body) Destroy(body.gameObject);
    }

    /// <summary>
    /// Rebuilds stats for level s.l and sets current hp and power to their maxima, so each spawn
    /// starts at full health. Hp max is scaled by the stage multiplier, and the result is broadcast
    /// to every client.
    /// </summary>
    public override void OnSSetted() {
        StatStatic.CreateOrUpdateStatSs(s.statSs, this, this, s.l, statRs, null);
        hp = StatStatic.Get(s.statSs, StatType.Hp);
        power = StatStatic.Get(s.statSs, StatType.Power);
        hp.m *= hpMulti; hp.c = hp.m; power.c = power.m;
        faction = Faction.H;
        uiMarkCtrl.Init("Lv."+s.l+" "+JLang.ToStr(fullName), icon);
        pView.RPC("Rpc_syncHp", PhotonTargets.All, hp.c);
    }
    /// <summary>
    /// Only the owner broadcasts. Rpc_toggle also switches body because it may be detached.
    /// </summary>
    public override void Toggle(bool _isOn) { if(pView.isMine) pView.RPC("Rpc_toggle", PhotonTargets.All, _isOn); }
    [PunRPC] void Rpc_toggle(bool _isOn) { gameObject.SetActive(_isOn); body.gameObject.SetActive(_isOn); }

    /// <summary>
    /// Sets the pose on the transform, rigidbody and body, and sets both interpolation endpoints to
    /// the same pose, so remote copies do not slide over from where the creature died.
    /// </summary>
    public override void Respawn(int _lv, Vector3 _pos, Quaternion _rot) {
        s.l = _lv;
        tr.position = _pos; tr.rotation = _rot; rg.position = _pos; rg.rotation = _rot; body.tr.position = _pos; body.tr.rotation = _rot;
        latestCorrectPos = _pos; onUpdatePos = _pos; latestCorrectRot = _rot; onUpdateRot = _rot;
        OnSpawned();
    }
    /// <summary>
    /// The owner simulates physics. Other clients stay kinematic and are moved by interpolation.
    /// StopAllCoroutines stops loops from a previous life so they do not run twice.
    /// </summary>
    public void OnSpawned() {
        if (pView.isMine) { rg.useGravity = true; rg.isKinematic = false; }
        else { rg.useGravity = false; rg.isKinematic = true; }
        OnSSetted();
        Toggle(true);
        enabled = true;
        target = null; targetCtrl = null; GameManager.ins.OnCtrlSpawn(this);
        StopAllCoroutines(); StartCoroutine("IEnum_fsm"); StartCoroutine("IEnum_findTarget");
    }
    /// <summary>
    /// Wander loop. It picks a random stage nav-mesh vertex, jittered by up to 3 units, and paths
    /// to it. If no path is found it retries after 1 s. Otherwise it walks there and picks a new
    /// point after 5–6 s, whether or not it arrived.
    /// </summary>
    IEnumerator IEnum_fsm() {
        NavMeshTriangulation nt_ = Stage.ins.navTri;
        while (true) {
            Vector3 pos_ = nt_.vertices[Random.Range(0,nt_.vertices.Length)] + Random.insideUnitSphere*3;
            bool isConnected = NavMesh.CalculatePath(tr.position, pos_, 1, nPath);
            if (!isConnected) yield return new WaitForSeconds(1);
            else {
                for (int a=0; a<nPath.corners.Length-1; a++) Debug.DrawLine(nPath.corners[a], nPath.corners[a+1], Color.magenta, 3);
                // Values below 0 clamp to a speed of 0, so about 0.2/2.2 ≈ 9% of trips leave the
                // creature standing. For example, -0.1 gives 0, and 1.5 gives 1.5 × speedMulti.
                float rand_ = Random.Range(-0.2f, 2);
                moveSpeedFactor = Mathf.Clamp(rand_, 0, 2) * speedMulti;
                StopCoroutine("IEnum_moveTo"); StartCoroutine("IEnum_moveTo", nPath.corners);
                yield return new WaitForSeconds(Random.Range(5f,6f));
            }
        }
    }
    /// <summary>
    /// Follows path corners from index 1, since corner 0 is the start position. Every 0.05 s it
    /// sets a forward-only move input and a turn input. It moves to the next corner once within 0.2
    /// units and clears both inputs at the end.
    /// </summary>
    IEnumerator IEnum_moveTo(Vector3[] _poss) {
        float delT = 0.05f;
        isMoveToOn = true;
        for (int a=1; a<_poss.Length; a++) {
            while (isMoveToOn) {
                Vector3 pos_ = _poss[a];
                Vector3 diff_ = pos_ - tr.position;
                float dist_ = diff_.magnitude;
                if (!target || !isLookAtTarget) {
                    Vector3 local_ = tr.InverseTransformDirection(diff_.normalized);
                    // Forward input is min(distance, 1), so the creature slows only inside the
                    // last unit. Turning uses the local sideways part of the direction, times 5.
                    moveInput = new Vector2(0, Mathf.Min(dist_, 1));
                    lookInput = new Vector2(local_.x*5, 0);
                }
                else {
                    // While facing a target, turning follows the target's local x instead, clamped
                    // to magnitude 3. Movement still follows the path.
                    Vector3 lookLocal_ = Vector3.ClampMagnitude(tr.InverseTransformPoint(target.tr.position), 3);
                    moveInput = new Vector2(0, Mathf.Min(dist_, 1));
                    lookInput = new Vector2(lookLocal_.x, 0);
                }
                if (dist_ < 0.2f) break;
                yield return new WaitForSeconds(delT);
            }
            if (!isMoveToOn) break;
            yield return new WaitForSeconds(delT);
        }
        moveInput = Vector2.zero; lookInput = Vector2.zero;
    }
    /// <summary>
    /// Owner-only chase loop. Each pass re-paths to the target, may attack, and waits. When the
    /// target is lost, the loop hands back to IEnum_findTarget.
    /// </summary>
    IEnumerator IEnum_chase() {
        if (pView.isMine) {
            NavMeshTriangulation nt_ = Stage.ins.navTri;
            while (true) {
                if (!target) break;
                else if (attackCnt > 2) {
                    attackCnt = 0;
                    Vector3 pos_ = nt_.vertices[Random.Range(0,nt_.vertices.Length)] + Random.insideUnitSphere*3;
                    NavMesh.CalculatePath(tr.position, pos_, 1, nPath);
                    moveSpeedFactor = 4 * speedMulti;
                    StopCoroutine("IEnum_moveTo"); StartCoroutine("IEnum_moveTo", nPath.corners);
                    yield return new WaitForSeconds(Random.Range(0.5f, 2.5f));
                }
                else {
                    if (targetCtrl && targetCtrl.hp.c <= 0) { target = null; targetCtrl = null; break; }
                    NavMesh.CalculatePath(tr.position, target.tr.position, 1, nPath);
                    moveSpeedFactor = 3 * speedMulti;
                    StopCoroutine("IEnum_moveTo"); StartCoroutine("IEnum_moveTo", nPath.corners);
                    
                    Vector3 diff_ = target.tr.position - tr.position;
                    float dist_ = diff_.magnitude;
                    Attack attack_ = null;
                    int attackIdx_ = -1;
                    // Each attack except the last is taken if in range and a roll beats its
                    // chance; the first match wins. The last is taken whenever in range, with no
                    // roll. Example: with [dist 2, chance 0.3] and [dist 10], at distance 1.5 the
                    // first is used 30% of the time and the second otherwise. At 5 only the second
                    // is used, and at 12 neither is.
                    for (int a=0; a<attacks.Length; a++) {
                        if (a < attacks.Length-1) {
                            if (dist_ < attacks[a].attackDist && Random.Range(0f,1f) < attacks[a].chance) { attack_ = attacks[a]; attackIdx_ = a; break; }
                        } else if (dist_ < attacks[a].attackDist) { attack_ = attacks[a]; attackIdx_ = a; }
                    }
                    if (attackIdx_ >= 0) {
                        isLookAtTarget = true;
                        attackCnt++;
                        // The owner sends its fire position and direction, so every client spawns
                        // the shot from the same pose. Only the direction of diff_ matters to
                        // LookRotation.
                        if (attack_.p_shot) pView.RPC("Rpc_rangeAttack", PhotonTargets.All, attackIdx_, attack_.firePos.position, diff_);
                        else pView.RPC("Rpc_meleeAttack", PhotonTargets.All, attackIdx_);
                        yield return new WaitForSeconds(attack_.rayDelay);
                        yield return new WaitForSeconds(attack_.endDelay);
                    }
                    else { isLookAtTarget = false; yield return new WaitForSeconds(0.5f); }
                }
                yield return null;
            }
            // Clears any wander or move coroutine still running before target finding starts
            // again.
            StopAllCoroutines(); StartCoroutine("IEnum_findTarget");
        }
    }

    /// <summary>
    /// In DefenseRelic mode it picks one random relic from relics["A"] once, starts the chase and
    /// ends. In SurviveInRound mode it falls through to the polling loop below. Other objectives do
    /// nothing.
    /// </summary>
    IEnumerator IEnum_findTarget() {
        switch(Stage.ins.objective) {
            case Stage.Objective.DefenseRelic:
                if (!target) { target = Stage.ins.relics["A"][Random.Range(0,Stage.ins.relics["A"].Count)]; StartCoroutine("IEnum_chase"); }
                yield break;
            case Stage.Objective.SurviveInRound:
                break;
            default:
                yield break;
        }
        
        while (true) {
            // A held target is checked every second and dropped once it is a dead Controllable.
            // Without a target, Detector chooses among live controllables. If none is found,
            // wandering restarts and the next check is in 3 s; otherwise the chase restarts and
            // the next check is in 1 s.
            if (target) { if (target is Controllable) { targetCtrl = (Controllable)target; if (targetCtrl.hp.c <= 0) { target = null; targetCtrl = null; } } yield return new WaitForSeconds(1); }
            else {
                targetCtrl = Detector.GetTargetInCtrls(detectMode, this, GameManager.ins.GetAliveCtrls());
                target = targetCtrl;
                StopCoroutine("IEnum_moveTo");
                if (targetCtrl == null) { StopCoroutine("IEnum_fsm"); StartCoroutine("IEnum_fsm"); yield return new WaitForSeconds(3); }
                else { StopCoroutine("IEnum_chase"); StartCoroutine("IEnum_chase"); yield return new WaitForSeconds(1); }
            }
        }
    }

    void Update() {
        if (pView.isMine) {
            // On the owner, body is a detached visual that is smoothed toward the rigidbody each
            // frame, so physics-step motion is not drawn as jitter.
            if (body.tr.parent == tr) body.tr.SetParent(null);
            body.tr.rotation = tr.rotation;
            body.tr.position = Vector3.SmoothDamp(body.tr.position, rg.position, ref posSmoothDamp, Time.fixedDeltaTime);

            t += Time.deltaTime;
            if (t < 0.03f) return;
            // t resets to 0 rather than subtracting 0.03, so leftover frame time is dropped.
            t = 0;
            ApplyInput(moveInput, lookInput, 0.03f);
        }
        else {
            // On remote clients body is reattached and zeroed, and the root is interpolated
            // between the last two received poses.
            if (body.tr.parent != tr) { body.tr.SetParent(tr); body.tr.localPosition = Vector3.zero; body.tr.localRotation = Quaternion.identity; }
            fraction += 0.15f;
            tr.position = Vector3.Lerp(onUpdatePos, latestCorrectPos, fraction);
            tr.rotation = Quaternion.Lerp(onUpdateRot, latestCorrectRot, fraction);
            t_animUpdate += Time.deltaTime;
            // The animator is stepped by hand, 0.09 s every 0.07 s of frame time.
            if (t_animUpdate < 0.07f) return;
            t_animUpdate = 0;
            movedByRMotion = anim.GetBool(AnimParam.movedByRMotion);
            anim.Update(0.09f);
        }
    }
    void FixedUpdate() {
        if (!pView.isMine) return;
        // The ray starts 1 unit up and reaches 3 units, so ground up to 2 units below the origin
        // is found. posY is the height above that ground; 100 means nothing was hit. Below 0.2
        // counts as grounded.
        if (Physics.Raycast(tr.position+Vector3.up, Vector3.down, out hit, 3, 1048577)) { posY = tr.position.y - hit.point.y; platformTr = hit.transform; }
        else posY = 100;
        anim.SetFloat(AnimParam.posY, posY);
        if (posY < 0.2f) {
            // isOnAir is set only after 1.5 s without ground, so short drops never trigger landing
            // logic. Landing faster than 15 units/s downward deals twice that speed as damage; for
            // example, -20 gives 40, with no attacker.
            if (isOnAir && Time.time - jumpTime > 0.5f) {
                isOnAir = false;
                if (isLocal && control.isOnSprint) {
                    state = Controllable.State.Idle; SetState(Controllable.State.Sprint);
                }
                if (lastVelYOnAir < -15) OnHit(new DmgInfo(){dmg = lastVelYOnAir * -2});
            }
            else if (hit.transform != lastPlatformTr) {
                platformTr = hit.transform;
                movingPlatform = platformTr.GetComponent<PlatformMoving>();
                if (movingPlatform != null) startRot = movingPlatform.angY;
                lastPlatformTr = platformTr;
            }
        }
        else {
            t_afterOnAir += Time.fixedDeltaTime;
            if (!isOnAir && t_afterOnAir > 1.5f) { isOnAir = true; t_afterOnAir = 0; }
            lastVelYOnAir = rg.velocity.y;
        }
    }

    /// <summary>
    /// Writes the move values and vertical speed to the animator, steps it, then turns and drives
    /// the rigidbody.
    /// </summary>
    public override void ApplyInput(Vector2 _move, Vector2 _look, float _delT) {
        moveX = _move.x; moveY = _move.y; velY = rg.velocity.y;
        movedByRMotion = anim.GetBool(AnimParam.movedByRMotion);
        anim.SetFloat(AnimParam.moveX, _move.x*moveSpeedFactor*speedMulti);
        anim.SetFloat(AnimParam.moveY, _move.y*moveSpeedFactor*speedMulti);
        anim.SetFloat(AnimParam.velY, velY);
        anim.Update(_delT);
        lookSpeedFactor = 1;

        if (platformTr != null) {
            if (movingPlatform != null) {
                // On a moving platform, yaw is rebuilt each tick from tempRot, the platform's turn
                // since landing, and the turn input accumulated at 300°/s. On other ground, input
                // turns the body directly at 150°/s; for example, 1 × 0.03 × 150 = 4.5° per tick.
                lookX += _look.x * _delT * 300 * lookSpeedFactor;
                tr.rotation = tempRot * Quaternion.Euler(0, (movingPlatform.angY - startRot) + lookX, 0);
            }
            else {
                tr.rotation *= Quaternion.Euler(new Vector3(0, _look.x*_delT*150*lookSpeedFactor, 0));
                tempRot = tr.rotation; lookX = 0;
            }
        }
        else tempRot = tr.rotation;

        if (movedByRMotion) {
            // Under root motion, velocity comes from the animator's delta position times 35.
            // Gravity is off once grounded and more than 0.2 s past jumpTime.
            rg.velocity = anim.deltaPosition * 35;
            if (posY < 0.2f && Time.time - jumpTime > 0.2f) rg.useGravity = false;
            else rg.useGravity = true;
            return;
        }
        else if (posY < 0.2f && Time.time - jumpTime > 0.2f) {
            // Grounded walking at 1.6 × moveSpeedFactor × speedMulti, bent onto the ground normal
            // so it follows slopes. For example, a chase factor of 3 with speedMulti 1 and full
            // forward input gives 4.8. Sprint ignores sideways input.
            float speed_ = 1.6f * moveSpeedFactor * speedMulti; rg.useGravity = false;
            if (state == Controllable.State.Sprint) {
                Quaternion slopeRotation = Quaternion.FromToRotation(tr.up, hit.normal);
                rg.velocity = slopeRotation * (tr.forward * speed_);
            }
            else {
                Quaternion slopeRotation = Quaternion.FromToRotation(tr.up, hit.normal);
                rg.velocity = slopeRotation * ((tr.forward * _move.y + tr.right * _move.x) * speed_);
            }
        }
        else rg.useGravity = true;
    }

    public override void OnHit(DmgInfo _d) {
        // A hit is applied only when it has no attacker or when the attacker's view is owned here,
        // so each hit is counted on one machine and then broadcast.
        if (hp.c <= 0) return;
        if (_d.from != null && !_d.from.pView.isMine) return;
        Controllable atkCtrl_ = _d.from;
        bool isCrt_ = _d.crtRate > 1;
        // A crit rate above 1 multiplies damage; 10 at 1.5 gives 15. The attacker earns a quarter
        // of the damage as score (3.75 here), and this is sent along with hp so other clients can
        // copy it.
        float dmg_ = isCrt_ ? _d.dmg*_d.crtRate : _d.dmg;
        hp.c -= dmg_;
        if (atkCtrl_) {
            atkCtrl_.scoreByDmg += dmg_ * 0.25f; atkCtrl_.score += dmg_ * 0.25f;
            pView.RPC("Rpc_syncHp", PhotonTargets.All, hp.c, atkCtrl_.pView.viewID, atkCtrl_.score);
            if (atkCtrl_.isLocal) CrossHair.ins.ShowHitMark(icon, uiMarkCtrl.displayedName, _d.dmg, hp.m, hp.c, _d.dmgType);
        }
        else pView.RPC("Rpc_syncHp", PhotonTargets.All, hp.c);
        // A surviving creature is pushed and plays its hit animation. Outside DefenseRelic it
        // always retargets the attacker when it has no target, and otherwise does so with
        // chanceToTargetAttacker. StopAllCoroutines also stops IEnum_findTarget, which the chase
        // restarts when it ends.
        if (hp.c > 0) {
            rg.AddForce(_d.force * 10);
            anim.Play("hit");
            switch(Stage.ins.objective) {
                case Stage.Objective.DefenseRelic:
                break;
                default:
                    if (target == null) {
                        target = _d.from; StopAllCoroutines(); StartCoroutine("IEnum_chase");
                    }
                    else {
                        float t_rand_ = Random.Range(0f, 1f);
                        if(t_rand_ < chanceToTargetAttacker) {
                            target = _d.from; StopAllCoroutines(); StartCoroutine("IEnum_chase");
                        }
                    }
                break;
            }
        }
        else if (atkCtrl_) {
            // Kill score grows 3% per level; level 10 gives 7 × 1.3 = 9.1. Kills and score are
            // changed only where the attacker is owned.
            float addedScore_ = 7 * ( 1+0.03f*s.l);
            if (atkCtrl_.pView.isMine) { atkCtrl_.kills++; atkCtrl_.scoreByKill += addedScore_; atkCtrl_.score += addedScore_; atkCtrl_.SyncRecord(); if (atkCtrl_.isLocal) GameManager.ins.uiGamePopup.Show_killPopup(icon, uiMarkCtrl.displayedName, addedScore_, false, false); }
            GameManager.ins.OnScoreChanged(atkCtrl_);
        }
    }

    /// <summary>
    /// Runs on every client from Rpc_syncHp. The owner freezes the body and stops the AI. After 5 s
    /// the creature is hidden, which only the owner broadcasts, and is added to deadCreatures.
    /// </summary>
    void OnDie(Controllable _attackerCtrl) {
        anim.Play("die");
        if (pView.isMine) {
            rg.isKinematic = true;
            moveInput = Vector2.zero; lookInput = Vector2.zero;
            StopAllCoroutines();
        }
        LeanTween.delayedCall(gameObject, 5, ()=> { Toggle(false); GameManager.ins.deadCreatures.Add(this); });
        GameManager.ins.OnCtrlDie(this, _attackerCtrl);
    }
    [PunRPC] void Rpc_syncHp(float _hpC) {
        hp.c = _hpC;
        if (hp.c <= 0) OnDie(null);
    }
    [PunRPC] void Rpc_syncHp(float _hpC, int _attackerPid, float _attackerScore) {
        hp.c = _hpC;
        // The attacker is found by view ID. If it is not found, the score is not copied and OnDie
        // receives null.
        Controllable attackerCtrl_ = GameManager.ins.GetCtrls().Find(x => x.pView.viewID == _attackerPid);
        if (attackerCtrl_) { attackerCtrl_.score = _attackerScore; GameManager.ins.OnScoreChanged(attackerCtrl_); }
        if (hp.c <= 0) OnDie(attackerCtrl_);
    }

    [PunRPC] void Rpc_meleeAttack(int _idx) {
        // A coroutine cannot start on an inactive object, so hidden creatures ignore attack calls.
        if (!gameObject.activeSelf) return;
        StartCoroutine("IEnum_rpcMeleeAttack", _idx);
    }

    /// <summary>
    /// Runs on every client. After rayDelay it sphere-casts forward from the offset origin. Each
    /// hit on layer 20 gets OnHit. Other hits are grouped by their root tagged "A", and only the
    /// first collider of each root gets OnHit, so a target with several colliders is damaged once.
    /// </summary>
    IEnumerator IEnum_rpcMeleeAttack(int _idx) {
        Attack attack_ = attacks[_idx];
        anim.CrossFade(attack_.ani, 0.05f);
        yield return new WaitForSeconds(attack_.rayDelay);
        Vector3 rayOrigin_ = tr.position + tr.rotation * attack_.rayOriginOffset;
        Ray ray_ = new Ray(rayOrigin_, tr.forward); Debug.DrawRay(ray_.origin, ray_.direction * attack_.rayDist, Color.red, 1);
        RaycastHit[] hits = Physics.SphereCastAll(ray_, attack_.rayRadius, attack_.rayDist, 269484544);
        List<Transform> hitTrs = new List<Transform>();
        List<Transform> hitBoxTrs = new List<Transform>();
        DmgInfo d_ = new DmgInfo(){from = this, dmg = attack_.dmg * power.c, offensePoint = 1000, dmgType = DmgType.Default};
        bool isAttackSuccess = false;
        for (int a=0; a<hits.Length; a++) {
            Transform hit_ = hits[a].transform;
            if (hit_.gameObject.layer == 20) {
                isAttackSuccess = true;
                hit_.SendMessage("OnHit", d_, SendMessageOptions.DontRequireReceiver); continue;
            }
            Transform colRoot_ = hit_.root;
            if (colRoot_.CompareTag("A") && !hitTrs.Contains(colRoot_)) { hitTrs.Add(colRoot_); hitBoxTrs.Add(hit_); }
        }
        for (int a=0; a<hitBoxTrs.Count; a++) { isAttackSuccess = true;
            hitBoxTrs[a].SendMessage("OnHit", d_, SendMessageOptions.DontRequireReceiver);
        }
        // Setting attackCnt to 3 makes the owner's chase break off on its next pass.
        if (isAttackSuccess) {
            attackCnt = 3; isLookAtTarget = false;
        }
    }
    [PunRPC] void Rpc_rangeAttack(int _idx, Vector3 _pos, Vector3 _dir) {
        if (!gameObject.activeSelf) return;
        // Position and direction go into fields because a coroutine started by name takes one
        // argument.
        shotPos = _pos; shotDir = _dir; StartCoroutine("IEnum_rpcRangeAttack", _idx);
    }
    [PunRPC] void Rpc_aniPlay(string _ani) { anim.Play(_ani); }
    Vector3 shotPos, shotDir;
    /// <summary>
    /// After rayDelay, takes a pooled shot at the sent pose and gives it damage scaled by power, at
    /// speed 8.
    /// </summary>
    IEnumerator IEnum_rpcRangeAttack(int _idx) {
        Attack attack_ = attacks[_idx];
        anim.CrossFade(attack_.ani, 0.01f);
        yield return new WaitForSeconds(attack_.rayDelay);
        Shot shot_ = PoolManager.ins.GetShot(attack_.p_shot, shotPos, Quaternion.LookRotation(shotDir));
        DmgInfo d_ = new DmgInfo(){from = this, dmg = attack_.dmg * power.c, offensePoint = 1000, speed = 8, dmgType = DmgType.Default};
        shot_.Init(d_);
    }

    Vector3 latestCorrectPos, onUpdatePos;      // Lerpをするためのポイント
    Quaternion latestCorrectRot, onUpdateRot;       // Lerpをするためのポイント
    Vector3 pos = new Vector3();
    Quaternion rot;
    int type;
    float moveX, moveY;
    /// <summary>
    /// Writes and reads must keep the same order. The owner sends the rigidbody pose and animator
    /// inputs. Receivers interpolate from their current pose toward the received one, starting
    /// again from fraction 0.
    /// </summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
        if (stream.isWriting) {
            pos = rg.position; rot = rg.rotation;
            stream.Serialize(ref pos);
            stream.Serialize(ref rot);
            stream.Serialize(ref moveX);
            stream.Serialize(ref moveY);
            stream.Serialize(ref posY);
            stream.Serialize(ref velY);
            stream.Serialize(ref moveSpeedFactor);
        }
        else {
            stream.Serialize(ref pos);
            stream.Serialize(ref rot);
            stream.Serialize(ref moveX);
            stream.Serialize(ref moveY);
            stream.Serialize(ref posY);
            stream.Serialize(ref velY);
            stream.Serialize(ref moveSpeedFactor);
            latestCorrectPos = pos; latestCorrectRot = rot;
            onUpdatePos = rg.position; onUpdateRot = rg.rotation;
            // Animator parameters are set only while its object is active.
            if (anim.gameObject.activeSelf) {
                anim.SetFloat(AnimParam.moveX, moveX);
                anim.SetFloat(AnimParam.moveY, moveY);
                anim.SetFloat(AnimParam.posY, posY);
                anim.SetFloat(AnimParam.velY, velY);
            }
            fraction = 0;
        }
    }
    void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
        // Applies only to scene-owned creatures. The new master drives physics and AI, and every
        // other client goes kinematic.
        if (pView.isSceneView) {
            if (PhotonNetwork.isMasterClient) {
                name = "creature_master";
                rg.isKinematic = false; rg.useGravity = true;
                // The new master takes the creature on as it stands: its hp and life are not spawned anew.
                StopAllCoroutines(); StartCoroutine("IEnum_fsm"); StartCoroutine("IEnum_findTarget");
            }
            else {
                name = "creature_remote";
                rg.isKinematic = true; rg.useGravity = false;
            }
        }
    }
}
