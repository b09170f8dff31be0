/*
 * Switches effect objects on or off by keyword. Each call replaces the whole set of active
 * effects, and Awake starts with all of them off.
 */
using UnityEngine;

public class Effects : MonoBehaviour
{
    [System.Serializable]
    public struct EffectItem
    {
        public GameObject Effect;
        public string[] Keywords;
    }

    public EffectItem[] EffectItems;

    public void Awake()
    {
        SetEffectKeywords(null);
    }

    public void SetEffectKeywords(string[] keywords)
    {
        for (int i = 0; i < EffectItems.Length; i++)
        {
            var effectItem = EffectItems[i];
            bool active = false;

            if (keywords != null)
            {
                for (int j = 0; j < keywords.Length; j++)
                {
                    // An item turns on if any given keyword is in its list. For example, keywords
                    // {"storm"} activate an item listing {"rain","storm"}.
                    if (System.Array.IndexOf(effectItem.Keywords, keywords[j]) >= 0)
                    {
                        active = true;
                    }
                }
            }

            effectItem.Effect.SetActive(active);
        }
    }
}
