/*
 * Meat-bearing remains that shrink over decayTime and disappear unless they are collected first.
 * Start turns the collider into a trigger and starts the decay coroutine. Collect stops the decay
 * and pays meat into the GameManager, reduced by how far the decay has progressed. It then plays a
 * 0.5-second shrink before destroying the object.
 */
using UnityEngine;
using System.Collections;

public class Corpse : MonoBehaviour, ITooltipProvider
{
    [Header("Параметры")]
    public int meatAmount = 5;
    public float decayTime = 30f;
    private float timer = 0f;

    [Header("Визуал")]
    public float minScaleMultiplier = 0.5f;
    public float yScaleMultiplier = 0.3f;
    private Vector3 initialScale;

    private bool isCollected = false;

    private void Start()
    {
        initialScale = transform.localScale;

        Collider col = GetComponent<Collider>();
        if (col != null)
        {
            col.isTrigger = true;
        }

        StartCoroutine(DecayProcess());
    }

    /// <summary>
    /// The decay loop reads decayTime on every pass, so a new value applies even while the decay is
    /// running.
    /// </summary>
    public void SetDecayTime(float time)
    {
        decayTime = time;
    }

    private IEnumerator DecayProcess()
    {
        timer = 0f;

        // The loop ends early once Collect sets isCollected, which leaves removal to the fade-out
        // coroutine.
        while (timer < decayTime && !isCollected)
        {
            timer += Time.deltaTime;
            UpdateScale();
            yield return null;
        }

        if (!isCollected)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Width shrinks linearly toward minScaleMultiplier and height toward yScaleMultiplier. With
    /// the defaults at the halfway point, x and z scale by 0.75 and y by 0.65.
    /// </summary>
    private void UpdateScale()
    {
        float progress = timer / decayTime;
        float scaleMultiplier = 1f - (progress * (1f - minScaleMultiplier));
        float xzScale = initialScale.x * scaleMultiplier;
        float yScale = initialScale.y * (1f - progress * (1f - yScaleMultiplier));
        transform.localScale = new Vector3(xzScale, yScale, xzScale);
    }

    public void Collect()
    {
        if (isCollected) return;

        isCollected = true;

        if (GameManager.Instance != null)
        {
            // Decay costs up to 30% of the meat. For example, 100 meat collected after 15 of 30
            // seconds gives round(100 × 0.85) = 85. Without a GameManager nothing is paid, but the
            // corpse is still removed.
            int finalMeat = Mathf.RoundToInt(meatAmount * (1f - (timer / decayTime) * 0.3f));
            GameManager.Instance.AddMeat(finalMeat);
            Debug.Log($"[Corpse] Собран труп: +{finalMeat} мяса");
        }

        StartCoroutine(FadeOutAndDestroy());
    }

    private IEnumerator FadeOutAndDestroy()
    {
        float duration = 0.5f;
        float elapsed = 0f;
        Vector3 startScale = transform.localScale;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float progress = elapsed / duration;
            transform.localScale = startScale * (1f - progress);
            yield return null;
        }

        Destroy(gameObject);
    }

    public string GetTooltipText()
    {
        // This uses the same formula as Collect, so the tooltip shows what collecting now would
        // pay.
        int finalMeat = Mathf.RoundToInt(meatAmount * (1f - (timer / decayTime) * 0.3f));
        return $"Труп\n{finalMeat} мяса";
    }
}
