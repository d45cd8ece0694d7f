/*
 * Drives one orbiting planet's visuals: a ring-shaped trail, a spinning surface, fades in and out,
 * buildings, and the blend from one planet class to the next while it is terraformed. Start lays
 * out the trail circle, and Init takes the star data, starts the fade-in and picks the colour and
 * texture. Update runs each frame. It rotates the orbit and the planet, blends trail colour and
 * surface textures while terraforming, and settles on the new class afterwards. Buildings spawn
 * when the fade-in ends, and FadeOut reverses the fade and then destroys the object.
 */
using UnityEngine;

public class PlanetScript : MonoBehaviour {

    private LineRenderer planetTrail;
    public GameObject trailObject, planet;

    public GameObject trackingObject;
    /// <summary>
    /// Indexed in enum order: 0 BARREN, 1 DESERT, 2 TERRESTRIAL, 3 AQUATIC, 4 JUNGLE; classTextures
    /// follows the same order.
    /// </summary>
    public Color[] classColours = new Color[5];

    public Texture2D[] classTextures = new Texture2D[5];

    /// <summary>
    /// ConstructBuildings instantiates only entries 0 (one per acellerators) and 1 (one per
    /// batteries).
    /// </summary>
    public GameObject[] buildings = new GameObject[4];

    private Color trailColour = Color.white;

    /// <summary>
    /// Alpha multiplier for fades: counts up from 0 to 1 during a fade-in and down from 2 to 0
    /// during a fade-out.
    /// </summary>
    private float existTime = 0;
    /// <summary>
    /// crossFading is true while the material holds two class textures blended by _Blend.
    /// </summary>
    private bool fadingIn = false, fadingOut = false, crossFading = false;
    private HelperClasses.StarInfo information;

	// Use this for initialization
	void Start () 
    {
        planetTrail = trailObject.GetComponent<LineRenderer>();
        planetTrail.SetVertexCount(100);
        for (int n = 0; n <100; n++)
        {
            float thetha = (1f/100f)*Mathf.PI*2f*n;
            Vector3 distance = new Vector3(Mathf.Cos(thetha)*7f,0,Mathf.Sin(thetha)*7f);

            // 100 vertices on a radius-7 circle in the XZ plane, 3.6 degrees apart; vertex 0 is
            // placed at one degree instead of zero, and the SetPosition after this block writes
            // that one-degree point again.
            if(n == 0)
            {
                thetha = Mathf.PI / 180f;
                distance = new Vector3(Mathf.Cos(thetha) * 7f, 0, Mathf.Sin(thetha) * 7f);
                planetTrail.SetPosition(n,distance);
            }
            planetTrail.SetPosition(n, distance); 
        }

	}

    private Color TerraformCol(HelperClasses.PlanetClass classification, float amountTerraformed)
    {
        // Color.Lerp clamps t to 0..1, so 0.25 gives a colour a quarter of the way to the next
        // class; for JUNGLE, classification + 1 matches no case and LineColour returns white.
        return Color.Lerp(LineColour(classification), LineColour(classification + 1), amountTerraformed);
    }

    private void TerraformStart(HelperClasses.PlanetClass classification, bool starting)
    {
        // Starting loads the current class as _MainTex and the next as _TexMat2; finishing leaves
        // the next class alone in _MainTex. Either way _Blend returns to 0 so the main texture
        // shows fully.
        if (starting)
        {
            planet.renderer.material.SetTexture("_MainTex", SurfaceTexture(classification));
            planet.renderer.material.SetTexture("_TexMat2", SurfaceTexture(classification + 1));
            crossFading = true;
        }
        else
        {
            planet.renderer.material.SetTexture("_MainTex", SurfaceTexture(classification + 1));
            crossFading = false;
        }
        planet.renderer.material.SetFloat("_Blend", 0);
    }

    private void TerraformTex(HelperClasses.PlanetClass classification, float amountTerraformed)
    {
        // Clamped to 0..1 before reaching the shader, so 1.3 becomes 1.
        if (amountTerraformed <= 0f) { amountTerraformed = 0f; }
        if (amountTerraformed >= 1f) { amountTerraformed = 1f; }
        planet.renderer.material.SetFloat("_Blend", amountTerraformed);
    }

    public Color LineColour(HelperClasses.PlanetClass classification)
    {
        // Any value outside the five cases, such as JUNGLE + 1 from TerraformCol, stays white.
        Color toret = Color.white;
        switch(classification)
        {

                
                
                
            case HelperClasses.PlanetClass.BARREN:
                toret = classColours[0];
                break;
                
                
                
            case HelperClasses.PlanetClass.DESERT:
                toret = classColours[1];
                break;
                
                
                
            case HelperClasses.PlanetClass.TERRESTRIAL:
                toret = classColours[2];
                break;
                
                
                
            case HelperClasses.PlanetClass.AQUATIC:
                toret = classColours[3];
                break;
                
                
                
            case HelperClasses.PlanetClass.JUNGLE:
                toret = classColours[4];
                break;



        }
        return toret;
    }

    

   

     public Texture2D SurfaceTexture(HelperClasses.PlanetClass classification)
    {
        // Every class replaces it with its entry in classTextures.
        Texture2D toret = null;
        // Unlisted values, such as JUNGLE + 1 from TerraformStart, return null.
        switch (classification)
        {



            case HelperClasses.PlanetClass.BARREN:
                toret = classTextures[0];

                break;




            case HelperClasses.PlanetClass.DESERT:
                toret = classTextures[1];
                break;



            case HelperClasses.PlanetClass.TERRESTRIAL:
                toret = classTextures[2];
                break;



            case HelperClasses.PlanetClass.AQUATIC:
                toret = classTextures[3];
                break;



            case HelperClasses.PlanetClass.JUNGLE:
                toret = classTextures[4];
                break;

       

        }
        return toret;
    }
     public void Init(HelperClasses.StarInfo thisStar)
     {
         // A terraforming planet starts mid-blend; others get a single texture and their class
         // colour.
         FadeIn();
         information = thisStar;
         if (information.terraforming)
         {
             trailColour = TerraformCol(information.planetClass, information.howTerraformed);
             TerraformStart(information.planetClass, true);
         }
         else
         {
             planet.renderer.material.mainTexture = SurfaceTexture(information.planetClass);
             trailColour = LineColour(information.planetClass);
         }
     }
     private void ConstructBuildings()
     {
         // Each building spawns at the planet's centre with a random rotation and is parented to
         // the planet so it spins with it.
         for (int n = 0; n < information.acellerators; n++)
         {
             GameObject buildingholder = (GameObject)Instantiate(buildings[0], planet.transform.position, Random.rotation);
             buildingholder.transform.parent = planet.transform;
         }

         for (int n = 0; n < information.batteries; n++)
         {
             GameObject buildingholder = (GameObject)Instantiate(buildings[1], planet.transform.position, Random.rotation);
             buildingholder.transform.parent = planet.transform;
         }
     }
     public void FadeIn()
    {
        fadingIn = true;
        fadingOut = false;
        existTime = 0;
    }

     public void FadeOut()
    {
        fadingIn = false;
        fadingOut = true;
        // Falling at 2 per second from 2, the multiplier stays at or above 1 for the first half
        // second and reaches 0 after one second.
        existTime = 2;
        // Goes to this object and its children; DontRequireReceiver avoids an error when none
        // handles it.
        BroadcastMessage("BuildingFadeOut", SendMessageOptions.DontRequireReceiver);
    }
     public Transform GetFocusTransform()
     {
         return trackingObject.transform;
     }
	// Update is called once per frame
	void Update () 
    {

        // The root turns 20 degrees per second and the planet spins at 100; the tracking object
        // sits halfway between them and is what GetFocusTransform returns.
        transform.Rotate(new Vector3(0, 20 * Time.deltaTime, 0));

        trackingObject.transform.position = Vector3.Lerp(transform.position, planet.transform.position, 0.5f);
        planet.transform.Rotate(new Vector3(0, 100 * Time.deltaTime, 0));
        if (information.terraforming)
        {
            // The first terraforming frame only loads both textures. From the next frame, colour
            // and blend follow howTerraformed, and ManualFade gets the inverse, so 0.3 sends 0.7.
            if (crossFading)
            {
                trailColour = TerraformCol(information.planetClass, information.howTerraformed);
                TerraformTex(information.planetClass, information.howTerraformed);
                BroadcastMessage("ManualFade", 1 - information.howTerraformed, SendMessageOptions.DontRequireReceiver);
            }
            else
            TerraformStart(information.planetClass, true);

            // The trail fades from full colour to transparent along its length.
            planetTrail.SetColors(trailColour, new Color(trailColour.r, trailColour.g, trailColour.b, 0));
        }

        else if(crossFading)
            {
                // The star has already raised planetClass (or kept it, if the build was cancelled).
                TerraformStart(information.planetClass - 1, false);
                // Terraforming ended while blended: passing planetClass - 1 puts planetClass
                // itself in _MainTex and clears crossFading, so this branch runs for one frame.
                trailColour = LineColour(information.planetClass);
                planetTrail.SetColors(trailColour, new Color(trailColour.r, trailColour.g, trailColour.b, 0));
            }
        if(fadingIn)
        {
            existTime += Time.deltaTime;
            // This overrides the colours set above, so the trail alpha scales with existTime and
            // reaches full after one second.
            planetTrail.SetColors(new Color(trailColour.r, trailColour.g, trailColour.b, trailColour.a*existTime), new Color(trailColour.r, trailColour.g, trailColour.b, 0));
            planet.renderer.material.color = new Color(1, 1, 1, existTime);
            if(existTime >= 1)
            {
                fadingIn = false;
                // Buildings appear once the planet is fully opaque.
                ConstructBuildings();
            }
        }
        if(fadingOut)
        {
            existTime -= Time.deltaTime*2;
            planetTrail.SetColors(new Color(trailColour.r, trailColour.g, trailColour.b, trailColour.a * existTime), new Color(trailColour.r, trailColour.g, trailColour.b, 0));
            planet.renderer.material.color = new Color(1, 1, 1, existTime);
            if(existTime <= 0)
            {
                fadingOut = false;
                Destroy(gameObject);

            }

        }
	}
}
