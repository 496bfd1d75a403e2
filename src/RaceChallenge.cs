/*
 * Declares a challenge type that adds nothing to its Challenge base.
 */
using UnityEngine;

public class RaceChallenge : Challenge {

}
