using UnityEngine;

/// <summary>
/// Shows the particle renderer only while the panel is fully opaque, so particles never draw over a
/// panel that is fading.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class UIParticleEnabled : MonoBehaviour
{
    public UIPanel panelRoot;

    private ParticleSystem _particles;
    private float _caschedPanelAlpha = -1;

    void Start()
    {
        _particles = GetComponent<ParticleSystem>();
    }

    void Update()
    {
        // Work is done only when alpha changes. The cached value starts below any alpha, so the
        // first frame sets the renderer whatever the panel starts at.
        if(panelRoot.alpha != _caschedPanelAlpha)
        {
            _caschedPanelAlpha = panelRoot.alpha;
            _particles.GetComponent<Renderer>().enabled = _caschedPanelAlpha == 1;
        }        
    }
}
