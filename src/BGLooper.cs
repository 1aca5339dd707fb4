using UnityEngine;

public class BGLooper : MonoBehaviour
{
    Vector2 offset = Vector2.zero;

    Material mat;
    /// <summary>
    /// The movement speed of the mural.
    /// </summary>
    float speed = 1.0f;
    /// <summary>
    /// The side from which to ignore the mural.
    /// </summary>
    HA_NeglectSide neglectSide = HA_NeglectSide.nsLeft;

    /// <summary>
    /// Sets the speed of the mural movement.
    /// </summary>
    public void SetSpeed(float aSpeed)
    {
        // Only the magnitude is kept; the direction comes from the neglect side.
        speed = Mathf.Abs(aSpeed);
    }

    /// <summary>
    /// Sets the side from which to ignore the mural.
    /// </summary>
    public void SetNeglectSide(HA_NeglectSide aNeglectSide)
    {
        neglectSide = aNeglectSide;
    }

    void Start()
    {
        Vector3 s = base.transform.position;
        // Pushes the background to z 10 so it lies behind the other content.
        s.z = 10f;
        transform.position = s;
        // Renderer.material gives this object its own material instance, so the offset does not
        // change other objects sharing it.
        mat = GetComponent<Renderer>().material;
        offset = mat.GetTextureOffset("_MainTex");

        if (HA_User.GetChoosen != null)
        {
            float tmpOksSpeed = HA_User.GetChoosen.patient.oksSpeed;
            // A speed of 0 or less hides the background entirely; without a chosen user the
            // defaults are kept.
            gameObject.SetActive(tmpOksSpeed > 0);
            if (tmpOksSpeed > 0)
            {
                SetNeglectSide(HA_User.GetChoosen.patient.neglectSide);
                SetSpeed(tmpOksSpeed);
            }
        }
    }

    void Update()
    {
        if (this.gameObject.activeInHierarchy)
        {
            var speedForDirection = 0.0f;
            switch (neglectSide)
            {
                case HA_NeglectSide.nsLeft:
                    // Left neglect scrolls one way and right the other at a quarter of the speed;
                    // speed 2 moves the offset 0.5 per second.
                    speedForDirection = speed / 4.0f;
                    break;
                case HA_NeglectSide.nsRight:
                    speedForDirection = -speed / 4.0f;
                    break;
                default:
                    return; // We have no neglect side.
            }
            offset.x += speedForDirection * Time.deltaTime;
            mat.SetTextureOffset("_MainTex", offset);
        }
    }
}
