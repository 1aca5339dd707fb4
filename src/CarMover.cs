/*
 * Fills a UI panel with a row of car images and drives them leftward across it. InitializeCars
 * clears the panel and builds one car per name in carSpriteNamesArr. It shuffles them until the
 * visible set meets the flashing-light rule, keeps the first numCars and lines them up beyond the
 * right edge. Once a four-second delay has passed, Update slides each kept car left at a fixed
 * rate and destroys each one that has left the panel on the left. currentCars and flashLights are
 * parallel lists and must always be reordered together.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CarMover : MonoBehaviour
{
    /// <summary>
    /// Horizontal spacing, in panel units, between the panel's right edge and the first car and
    /// between neighbouring cars.
    /// </summary>
    private static float CAR_GAP = 50;

    public GameObject[] CarPrefabs;
    /// <summary>
    /// Indices 0 to 2 are built from their own prefabs, which have a Flashlights child; the rest
    /// share CarPrefabs[3] and get a sprite chosen by name.
    /// </summary>
    private string[] carSpriteNamesArr = "CarAmbulance;CarFirefighter;CarPolice;CarTruck;CarPassengerA;CarPassengerB;CarSchoolbus;CarTaxi".Split( ';' );
    public List<Image> currentCars = new List<Image>();
    /// <summary>
    /// Entry i belongs to currentCars[i]; it is null for cars without flashing lights.
    /// </summary>
    private List<Animator> flashLights = new List<Animator>();

    private RectTransform carsPanelRT;

    private float carMoveStartTime;

    /// <summary>
    /// Must run before the cars can move, since it sets carsPanelRT, which Update reads. A numCars
    /// of zero leaves the panel empty. A value above the eight available cars builds all eight but
    /// skips shuffling, trimming and placement.
    /// </summary>
    public void InitializeCars( int numCars, bool flashLightsOn ) {
        carsPanelRT = GetComponent<RectTransform>();
        // Removes the previous cars; Unity destroys them at the end of the frame, so for that
        // frame they sit alongside the new ones.
        foreach( RectTransform x in carsPanelRT ) {
            Destroy( x.gameObject );
        }
        currentCars.Clear();
        flashLights.Clear();
        if( numCars == 0 )
            return;        
        Sprite[] carSprites = Resources.LoadAll<Sprite>("Sprites/EYEW/General/Cars");        

        // instantiate all cars
        for( int i = 0; i < carSpriteNamesArr.Length; i++ ) {
            Image CarImage;
            Animator flashLightAnimator = null;
            // Each special car's light animator gets a random speed between 0.8 and 1.2, which
            // varies the blink rate from car to car.
            if( i < 3 ) {   // First 3 are special cars 
                CarImage = Instantiate( CarPrefabs[i] ).GetComponent<Image>();
                GameObject flashLightObj = CarImage.gameObject.transform.Find( "Flashlights" ).gameObject;
                flashLightAnimator = flashLightObj.GetComponent<Animator>();
                flashLightObj.SetActive( flashLightsOn );
                flashLightAnimator.speed = Random.Range( 0.8f, 1.2f );
            }
            else {
                CarImage = Instantiate( CarPrefabs[3] ).GetComponent<Image>();
                // Takes the first loaded sprite whose name contains the car name; if none matches,
                // the prefab's own sprite stays.
                for( int j = 0; j < carSprites.Length; j++ ) {
                    if( carSprites[j].name.IndexOf( carSpriteNamesArr[i] ) > -1 ) {
                        CarImage.sprite = carSprites[j];
                        break;
                    }
                }
            }
            CarImage.gameObject.name = carSpriteNamesArr[i];
            CarImage.transform.SetParent( transform );
            CarImage.SetNativeSize();
            CarImage.rectTransform.localScale = new Vector3( 1, 1, 1 );
            currentCars.Add( CarImage );
            flashLights.Add( flashLightAnimator );
        }

        // shuffle cars
        if( numCars > 0 && numCars <= currentCars.Count ) {
            // if flashLights are on and no car in the first "numCars" has them => shuffle again
            do {
                // With lights on, this repeats until at least one of the first numCars slots holds
                // one of the three special cars; with lights off, a single shuffle is enough.
                ShuffleCarSprites();

            } while( flashLightsOn && !flashLightsInFirst( numCars ) );

            // delete cars which are too many => clean memory
            for( int i = numCars; i < currentCars.Count; i++ ) {
                Destroy( currentCars[i].gameObject );
            }
            // Drops the destroyed cars from both lists; carSpriteNamesArr.Length equals the list
            // length here, so each range runs to the end.
            currentCars.RemoveRange( numCars, carSpriteNamesArr.Length - numCars );
            flashLights.RemoveRange( numCars, carSpriteNamesArr.Length - numCars );

            // Cars start off the panel to the right. E.g. a panel width of 800 and a gap of 50
            // give runningX 450; a 200-wide car at scale 1 goes to 450 + 100 = 550, and the next
            // car starts at 450 + 200 + 50 = 700.
            float runningX = carsPanelRT.rect.width / 2f + CAR_GAP;
            for( int i = 0; i < numCars; i++ ) {
                RectTransform rt = ( RectTransform )currentCars[i].transform;
                float posX = runningX + rt.rect.width / 2 * currentCars[i].transform.localScale.x;
                Vector3 pos = new Vector3( posX, -carsPanelRT.rect.height / 2, 0 );
                currentCars[i].transform.localPosition = pos;
                runningX += rt.rect.width + CAR_GAP;
            }

            // Movement begins four seconds of real time after setup.
            carMoveStartTime = Time.realtimeSinceStartup + 4f;
        }
    }

    /// <summary>
    /// True if any of the first numCars slots has an animator, which only the three special cars
    /// carry.
    /// </summary>
    private bool flashLightsInFirst( int numCars ) {
        for( int i = 0; i < numCars; i++ ) {
            if( flashLights[i] != null )
                return true;
        }
        return false;
    }

    /// <summary>
    /// Swaps each slot with a random slot anywhere in the list and moves the matching animator with
    /// it, so both lists stay aligned.
    /// </summary>
    private void ShuffleCarSprites() {
        for( int i = 0; i < currentCars.Count; i++ ) {
            int swapIndex = Random.Range( 0, currentCars.Count );
            if( i != swapIndex ) {
                Image tempSprite = currentCars[i];
                currentCars[i] = currentCars[swapIndex];
                currentCars[swapIndex] = tempSprite;
                Animator tempAnim = flashLights[i];
                flashLights[i] = flashLights[swapIndex];
                flashLights[swapIndex] = tempAnim;
            }
        }
    }

    private void Update() {
        // Nothing moves before InitializeCars has placed cars or while the start delay is still
        // running.
        if( currentCars.Count == 0 || Time.realtimeSinceStartup < carMoveStartTime )
            return;
        for( int i = 0; i < currentCars.Count; i++ ) {
            if( currentCars[i] != null ) {
                Vector3 pos = currentCars[i].transform.localPosition;

                // Each frame moves a car 80 units per second of scaled time.
                float moveDistInHours = 80f;
                pos.x -= moveDistInHours * Time.deltaTime;
                // A car is destroyed once its x is more than half its width past the panel's left
                // edge, e.g. below -400 - 100 = -500 for an 800-wide panel and a 200-wide car. Its
                // slot is set to null rather than removed, so indices stay stable and later frames
                // skip it.
                if( pos.x < -carsPanelRT.rect.width / 2 - ( currentCars[i].transform as RectTransform ).rect.width / 2 ) {
                    Destroy( currentCars[i].gameObject );
                    currentCars[i] = null;
                }
                else {
                    currentCars[i].transform.localPosition = pos;
                }
            }
        }        
    }
}
