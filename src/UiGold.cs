/*
 * Shows the player's gold in a text label: on enable it finds the scene's User and subscribes
 * UpdateUI to onGoldChanged, removing it on disable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiGold : MonoBehaviour 
{
    //============================//
    // Fields
    //============================//
    [SerializeField] AudioSource aSource;
    [SerializeField] AudioClip aClip_coin;
    [SerializeField] AudioClip aClip_goldChanged;
    [SerializeField] Text txt_gold;
    User user;
    
    
    //============================//
    // Unity methods
    //============================//
    void OnEnable()
    {
        // Requires a User in the scene; the label is not refreshed here, only on the next gold
        // change.
        user = FindObjectOfType<User>();
        user.onGoldChanged += UpdateUI;
    }
    
    void OnDisable()
    {
        user.onGoldChanged -= UpdateUI;
    }

    //============================//
    // etc
    //============================//
    public void UpdateUI(float _gold)
    {
        txt_gold.text = _gold.ToString("N0");
    }
}
