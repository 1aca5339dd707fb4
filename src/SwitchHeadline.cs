/*
 * Alternates two headline objects found by tag once per second. The first is shown at start, and
 * from then on one of the pair is active and the other hidden, in an endless coroutine started
 * from Start.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SwitchHeadline : MonoBehaviour
{
    private GameObject headline1;
    private GameObject headline2;

    // Start is called before the first frame update
    void Start()
    {
        headline1 = GameObject.FindWithTag( "Headline1" );
        headline2 = GameObject.FindWithTag( "Headline2" );
        StartCoroutine( SwitchHeadlines() );
    }

    IEnumerator SwitchHeadlines() {
        bool onOff = true;
        while( true ) {
            headline1.SetActive( onOff );
            headline2.SetActive( !onOff );
            yield return new WaitForSeconds( 1f ); // Waits 1 sec. 
            onOff = !onOff;
        }
    }
}
