/*
 * Drives a human pawn's visible body and its sounds. ChangeSkin fills the skinned meshes' material
 * arrays with one material for a grade. SetMode switches the LOD group and mesh visibility between
 * view, first-person and third-person. The handlers in the pub region play random clips for
 * shouts, hits, deaths and steps. Awake finds the owning PawnHuman and an AudioSource in the
 * parents, and the sound and physics handlers rely on both.
 */
using JetBrains.Annotations;
using UnityEngine;

public class BodyHumanTps : Body
{
    [System.Serializable]
    public class Sound
    {

        public AudioSource aSourche_breath;
        public AudioClip underWater;
        public AudioClip swim;
        public AudioClip breathNormal;
        public AudioClip breathRun;
        public AudioClip breathExhaust;
        public AudioClip voiceSurprise;
        public AudioClip[] ac_hurts;
        public AudioClip[] ac_dies;
        public AudioClip[] ac_shouts;
    }

    public Sound sound;
    public AudioClip[] ac_footSteps;
    public AudioClip[] ac_footStepsOnWater;

    public Transform handL;
    public Transform handR;
    public Transform handLEquipRoot;
    public Transform handREquipRoot;

    AudioSource aSource;

    /// <summary>
    /// Index 0 is the main mesh; ChangeSkin and View mode treat it differently from the other
    /// meshes.
    /// </summary>
    [SerializeField] SkinnedMeshRenderer[] skins;

    /// <summary>
    /// Material slot on the main mesh that gets headMatFps when ChangeSkin runs in first-person
    /// mode.
    /// </summary>
    [SerializeField] int headMatIdx;
    [SerializeField] Material headMatFps;

    PawnHuman human;
    [HideInInspector] public bool isSkinOn = false;

    Material[] mats;

    /// <summary>
    /// Time of the last step sound that played, used by the 0.3 second throttle in OnStep.
    /// </summary>
    float t_lastStep;

    protected override void Awake()
    {
        base.Awake();
        human = this.GetComponentInParent<PawnHuman>();
        aSource = this.GetComponentInParent<AudioSource>();
    }

    public void ChangeSkin(Skin skin_, Grade gr_, bool _isFpsMode)
    {
        // One material instance for the grade fills every slot except the first-person head slot.
        Material mat = skin_.GetMatIns((int)gr_);

        // The array is sized from the main mesh, and assigning it to materials replaces all of
        // that mesh's slots at once.
        mats = new Material[skins[0].materials.Length];
        for (int i = 0; i < mats.Length; i++)
        {
            if (_isFpsMode && i == headMatIdx)
            { mats[i] = headMatFps; }
            else
                mats[i] = mat;
        }

        for (int i = 0; i < skins.Length; i++)
        {
            if (i == 0)
            {
                skins[0].materials = mats;
            }
            else
            {
                // The other meshes get the grade material in every slot, whatever the mode.
                Material[] mat2 = new Material[skins[i].materials.Length];
                for (int k = 0; k < skins[i].materials.Length; k++)
                {
                    mat2[k] = mat;
                }
                skins[i].materials = mat2;
            }
        }
    }
    public override void SetMode(Mode mode_)
    {
        switch (mode_)
        {
            case Mode.View:
                GetComponent<LODGroup>().enabled = false;
                for (int i = 1; i < skins.Length; i++)
                {
                    skins[i].gameObject.SetActive(false);
                }

                // View mode copies the main mesh's first material into all of its slots, so any
                // other material there, such as headMatFps, is overwritten.
                Material mat = skins[0].materials[0];
                Material[] mat2 = new Material[skins[0].materials.Length];

                for (int k = 0; k < mat2.Length; k++)
                {
                    mat2[k] = mat;
                }
                skins[0].materials = mat2;

                break;
            case Mode.Fps:
                // First-person hides every mesh, the main one included.
                GetComponent<LODGroup>().enabled = false;
                for (int i = 0; i < skins.Length; i++)
                {
                    skins[i].gameObject.SetActive(false);
                }
                break;

            case Mode.Tps:
                GetComponent<LODGroup>().enabled = true;
                for (int i = 0; i < skins.Length; i++)
                {
                    skins[i].gameObject.SetActive(true);
                }
                break;
        }
    }

    #region pub

    public void Shout(float _vol)
    {
        // Shout plays through the pawn's own aSource, not the AudioSource cached in Awake.
        human.aSource.PlayOneShot(sound.ac_shouts[Random.Range(0, sound.ac_shouts.Length)], _vol);
    }

    public void OnHit()
    {
        aSource.PlayOneShot(sound.ac_hurts[Random.Range(0, sound.ac_hurts.Length)]);
    }

    public void OnDie()
    {
        aSource.PlayOneShot(sound.ac_dies[Random.Range(0, sound.ac_dies.Length)]);
    }

    public void OnStep()
    {
        // Steps less than 0.3 s apart are dropped: with steps at 1.0, 1.2 and 1.4 s only the first
        // and last play, since 1.2 - 1.0 = 0.2 but 1.4 - 1.0 = 0.4.
        if (Time.time - t_lastStep > 0.30f)
        {
            if (human.water)
            {
                aSource.PlayOneShot(ac_footStepsOnWater[Random.Range(0, ac_footStepsOnWater.Length)]);
            }
            else
            {
                // Land steps play at 0.7 volume; water steps play at full volume.
                aSource.PlayOneShot(ac_footSteps[Random.Range(0, ac_footSteps.Length)], 0.7f);
            }

            t_lastStep = Time.time;
        }
    }

    #endregion

    #region pri    

    public void ToggleGravity(int _isOn)
    {

    }
    public void ToggleKinematic(int _isOn)
    {
        // Any non-zero argument makes the pawn's rg kinematic, and zero makes it non-kinematic.
        human.rg.isKinematic = (_isOn == 0 ? false : true);
    }
    #endregion
}
