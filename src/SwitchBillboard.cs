/*
 * Alternates two billboard texts found by tag every three seconds. The first is shown at start,
 * and from then on one of the pair is active and the other hidden, in an endless coroutine started
 * from Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwitchBillboard : MonoBehaviour
{
    private GameObject billboard1;
    private GameObject billboard2;

    // Start is called before the first frame update
    void Start()
    {
        billboard1 = GameObject.FindWithTag( "BillboardText1" );
        billboard2 = GameObject.FindWithTag( "BillboardText2" );
        StartCoroutine( SwitchHeadlines() );
    }

    IEnumerator SwitchHeadlines() {                
        bool onOff = true;
        while( true ) {
            billboard1.SetActive( onOff );
            billboard2.SetActive( !onOff );
            yield return new WaitForSeconds( 3f ); // Waits 3 secs. 
            onOff = !onOff;
        }
    }
}
