// Stands in for UPGEN Lighting's UL_FastGI (global): the fast GI light component; it lights nothing.
using UnityEngine;

public class UL_FastGI : MonoBehaviour
{
}
