/*
 * Spawns a prefab as a child after a delay the first time the object is enabled, matching a
 * placeholder transform. It can also raise the render queue above an NGUI widget and scale the
 * particle sizes. Later enables restart the spawned particles instead of spawning again.
 */
using UnityEngine;

public class InstantiateAfterDelay : MonoBehaviour
{
    public float delay;
    public GameObject prefabToInstantiate;
    public Transform transformPlaceholder;

    public GameObject instance;

    public UIPanel renderInFrontOfNguiUiPanel;
    public UIWidget renderInFrontOfNguiWidget;
    public int renderQueue = 3001;
    public float particlesScale = 1f;

    void OnEnable()
    {
        // instance is set only when the delayed call runs, so enabling again before then schedules
        // another call.
        if (instance == null)
        {
            this.InvokeAsync(delay, Instantiate);
        }
        else
        {
            var particleSystems = instance.GetComponentsInChildren<ParticleSystem>();
            int count = particleSystems.Length;
            for (int i = 0; i < count; ++i)
            {
                particleSystems[i].Stop();
                particleSystems[i].Play();
            }
        }
    }

    private void Instantiate()
    {
        var transformToPlace = (transformPlaceholder == null) ? gameObject.transform : transformPlaceholder;
        instance = Instantiate(prefabToInstantiate, transformToPlace.position, transformToPlace.rotation) as GameObject;
        var instanceTransform = instance.transform;
        instanceTransform.localScale = transformToPlace.localScale;
        // Setting parent this way keeps the world position and rotation just set.
        instanceTransform.parent = transform;
        instance.SetActive(true);
        if (renderInFrontOfNguiUiPanel != null && renderInFrontOfNguiWidget != null)
        {
            var drawOrder = DialogManager.GetDrawOrder(renderInFrontOfNguiUiPanel, new UIWidget[] { renderInFrontOfNguiWidget });
            // Never lowers renderQueue: a panel starting at 3000 with draw order 5 gives at least
            // 3006.
            renderQueue = Mathf.Max(renderQueue, renderInFrontOfNguiUiPanel.startingRenderQueue + drawOrder + 1);
            var renderers = instance.GetComponentsInChildren<Renderer>();
            int count = renderers.Length;
            for (int i = 0; i < count; ++i)
            {
                renderers[i].material.renderQueue = renderQueue;
            }
        }
        // A scale within 0.001 of 1 leaves the particles untouched.
        if (Mathf.Abs(particlesScale - 1f) > 0.001f)
        {
            var particleSystems = instance.GetComponentsInChildren<ParticleSystem>();
            int count = particleSystems.Length;
            for (int i = 0; i < count; ++i)
            {
                var system = particleSystems[i];
                system.startSize = system.startSize * particlesScale;
            }
        }
    }
}
