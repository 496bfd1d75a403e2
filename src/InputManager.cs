/*
 * Polls the player's bound keys and the mouse each frame and copies the results into boolean and
 * axis fields on the player, weapon, menu and VGS managers, which then read those fields. Named
 * bindings go through cInput: RegisterInputs creates them from menuMgr.controlEntries,
 * UpdateInputs rebinds them from the same entries, and ResetToDefaultInputs rebinds them from the
 * inputs array. Update gates keyboard and mouse polling by currentInputState, but it polls the
 * menu keys in every state. DisableAllInput puts the player and weapon fields into a released,
 * motionless state.
 */
using UnityEngine;

public class InputManager : MonoBehaviour {
										// This script is what allows all physical player input to be transferred to the game
		public PlayerManager    playerMgr;
		public WeaponManager    weaponMgr;
		public MenuManager      menuMgr;
		public VGS              vgsMgr;
		/// <summary>
		/// Default bindings. ResetToDefaultInputs walks this array by index and passes each inputId
		/// and inputKey to cInput.ChangeKey.
		/// </summary>
		public InputEntry[]     inputs;
		/// <summary>
		/// Update reads this every frame. Changing it only stops polling and leaves the fields at
		/// their last values, so call DisableAllInput to clear them.
		/// </summary>
		public InputState       currentInputState;
		public KeyCode[]        modifierKeys;


		[System.Serializable]
		public class InputEntry {
			
			public string           inputId         = "null";
			public string           inputDisplay    = "null display";
			public string           inputKey        = string.Empty;
			
		}
		
		// This is to toggle whether input is allowed
		public enum InputState {
			
			enabled,
			/// <summary>
			/// This state skips both PlayerKeyboardInput and PlayerMouseInput, while Update still
			/// polls the menu and VGS keys.
			/// </summary>
			mouseAndKeyboardDisabled,
			mouseDisabled,
			keyboardDisabled
			
		}
		
		void Start () {
		}
	
		/// <summary>
		/// Held and pressed flags become false, released flags become true and the mouse axes
		/// become zero, so readers see each action as just let go rather than stuck down. A
		/// disabled device is not polled, so these values stay until polling resumes. Menu flags,
		/// inputChallengeReset and combatMgr.inputReadyUp are not touched.
		/// </summary>
		public void DisableAllInput () {
			
			// All movement is disabled
			
			playerMgr.inputMoveForward      = false;
			playerMgr.inputMoveBackward     = false;
			playerMgr.inputMoveLeft         = false;
			playerMgr.inputMoveRight        = false;
			playerMgr.inputMoveUp           = false;
			playerMgr.inputMoveDown         = false;
			playerMgr.inputRollLeft         = false;
			playerMgr.inputRollRight        = false;
			playerMgr.inputSpinning         = false;
			playerMgr.inputStop             = false;
			playerMgr.inputToggleSpider     = false;
			
			playerMgr.inputMoveForwardDown  = false;
			playerMgr.inputMoveBackwardDown = false;
			playerMgr.inputMoveLeftDown     = false;
			playerMgr.inputMoveRightDown    = false;
			playerMgr.inputMoveUpDown       = false;
			playerMgr.inputMoveDownDown     = false;
			playerMgr.inputRollLeftDown     = false;
			playerMgr.inputRollRightDown    = false;
			playerMgr.inputSpinningDown     = false;
			playerMgr.inputStopDown         = false;
			playerMgr.inputToggleSpiderDown = false;
			
			playerMgr.inputMoveForwardUp    = true;
			playerMgr.inputMoveBackwardUp   = true;
			playerMgr.inputMoveLeftUp       = true;
			playerMgr.inputMoveRightUp      = true;
			playerMgr.inputMoveUpUp         = true;
			playerMgr.inputMoveDownUp       = true;
			playerMgr.inputRollLeftUp       = true;
			playerMgr.inputRollRightUp      = true;
			playerMgr.inputSpinningUp       = true;
			playerMgr.inputStopUp           = true;
			playerMgr.inputToggleSpiderUp   = true;
			
			
			// Weapons
			weaponMgr.inputWeaponSlot1Down  = false;
			weaponMgr.inputWeaponSlot2Down  = false;
			weaponMgr.inputWeaponSlot3Down  = false;
			weaponMgr.inputWeaponSlot4Down  = false;
			weaponMgr.inputWeaponSlot5Down  = false;
			weaponMgr.inputReloadDown       = false;
			
			playerMgr.inputToggleBurstDown  = false;
			
			
			// The chained assignment sets the weaponMgr field first and then copies the same value
			// to playerMgr, keeping both in step as PlayerMouseInput does.
			playerMgr.inputPrimaryFire      = weaponMgr.inputPrimaryFire      = false;
			playerMgr.inputSecondaryFire    = weaponMgr.inputSecondaryFire    = false;
			
			playerMgr.inputPrimaryFireDown  = weaponMgr.inputPrimaryFireDown  = false;
			playerMgr.inputSecondaryFireDown= weaponMgr.inputSecondaryFireDown= false;
			
			playerMgr.inputPrimaryFireUp    = weaponMgr.inputPrimaryFireUp    = true;
			playerMgr.inputSecondaryFireUp  = weaponMgr.inputSecondaryFireUp  = true;
			
			playerMgr.inputMouseX           = 0;
			playerMgr.inputMouseY           = 0;
			
			weaponMgr.inputWeaponSlotSelectUpDown   = false;
			weaponMgr.inputWeaponSlotSelectDownDown = false;
			
		}
		
		/// <summary>
		/// Rebinds each inputs[i] through cInput.ChangeKey. The log line reads
		/// menuMgr.controlEntries at the same index, so controlEntries needs at least inputs.Length
		/// elements or the indexing throws.
		/// </summary>
		public void ResetToDefaultInputs () {
			
			for(int i=0; i<inputs.Length; i++) {
				
				Debug.Log("Resetting key " + menuMgr.controlEntries[i].controlId + " to " + menuMgr.controlEntries[i].controlKey);
				
				cInput.ChangeKey(inputs[i].inputId, inputs[i].inputKey);
				
				}
			
		}

		/// <summary>
		/// Applies every controlId and controlKey pair in menuMgr.controlEntries to cInput, in
		/// array order. An empty array changes nothing.
		/// </summary>
		public void UpdateInputs () {
			
			for(int i=0; i<menuMgr.controlEntries.Length; i++) {
				
				Debug.Log("Updating key " + menuMgr.controlEntries[i].controlId + " to " + menuMgr.controlEntries[i].controlKey);
				
				cInput.ChangeKey( menuMgr.controlEntries[i].controlId , menuMgr.controlEntries[i].controlKey );
				
			}
			
		}
		
		public void RegisterInputs () {
			
			// A scene object named "cObject" is taken as the sign that bindings already exist, and
			// in that case nothing is registered.
			if(GameObject.Find("cObject") != null) {
				
				// cInput already exists, so do not register the new keys as it resets everything
				
			} else {
				
				// Special Menu inputs for Esc, enter
				
				cInput.SetKey("MenuBack",   "Escape");
				cInput.SetKey("MenuEnter",  "Return");	
				
				// Player inputs
				
				for(int i=0; i<menuMgr.controlEntries.Length; i++) {
					
					cInput.SetKey(	menuMgr.controlEntries[i].controlId,
					                menuMgr.controlEntries[i].controlKey											
					);
					
				}
				
				
			}
		
		}
		
		void Update () {
			
			// The keyboard is polled when the state is enabled or mouseDisabled, and the mouse
			// when it is enabled or keyboardDisabled. For example, under keyboardDisabled only
			// PlayerMouseInput runs, so the movement flags keep whatever they held before.
			if(currentInputState == InputState.enabled || currentInputState == InputState.mouseDisabled) {
				PlayerKeyboardInput();
			}
			if(currentInputState == InputState.enabled || currentInputState == InputState.keyboardDisabled) {
				PlayerMouseInput();
			}
			
			// These lines run in every input state, so menus still respond when player input is
			// off.
			menuMgr.inputMenuBackDown       = (cInput.GetKeyDown("MenuBack"));
			menuMgr.inputMenuEnterDown      = (cInput.GetKeyDown("MenuEnter"));
			menuMgr.inputMenuTildeDown      = (cInput.GetKeyDown("MenuTilde"));
			menuMgr.inputMenuScoreDown      = (cInput.GetKeyDown("MenuScore"));
			menuMgr.inputMenuScoreUp        = (cInput.GetKeyUp  ("MenuScore"));
			menuMgr.inputMenuLoadoutDown    = (cInput.GetKeyDown("MenuLoadout"));
			
			// Chat keys are read only while the VGS status is idle. In any other status,
			// inputChatGlobal and inputChatTeam keep their last value.
			if(vgsMgr.currentStatus == VGS.Status.idle) {
				menuMgr.inputChatGlobal         = (cInput.GetKeyDown("GlobalChat"));
				menuMgr.inputChatTeam           = (cInput.GetKeyDown("TeamChat"));
			}
			
			// OpenVGS is polled whatever the VGS status is.
			vgsMgr.inputOpenVGS             = (cInput.GetKeyDown("OpenVGS"));
		
		}
		
		
		/// <summary>
		/// Each movement action name is queried three times, through GetKey, GetKeyDown and
		/// GetKeyUp, to fill its held, pressed and released fields on playerMgr.
		/// </summary>
		void PlayerKeyboardInput () {
			
			// Down keys
			
			playerMgr.inputMoveForward      = (cInput.GetKey("MoveForward"));
			playerMgr.inputMoveBackward     = (cInput.GetKey("MoveBackward"));
			playerMgr.inputMoveLeft         = (cInput.GetKey("MoveLeft"));
			playerMgr.inputMoveRight        = (cInput.GetKey("MoveRight"));
			playerMgr.inputMoveUp           = (cInput.GetKey("MoveUp"));
			playerMgr.inputMoveDown         = (cInput.GetKey("MoveDown"));
			playerMgr.inputRollLeft         = (cInput.GetKey("RollLeft"));
			playerMgr.inputRollRight        = (cInput.GetKey("RollRight"));
			playerMgr.inputSpinning         = (cInput.GetKey("Spinning"));
			playerMgr.inputStop             = (cInput.GetKey("Stop"));
			playerMgr.inputToggleSpider     = (cInput.GetKey("ToggleSpider"));
			
			// Once pressed use this
			
			playerMgr.inputMoveForwardDown  = (cInput.GetKeyDown("MoveForward"));
			playerMgr.inputMoveBackwardDown = (cInput.GetKeyDown("MoveBackward"));
			playerMgr.inputMoveLeftDown     = (cInput.GetKeyDown("MoveLeft"));
			playerMgr.inputMoveRightDown    = (cInput.GetKeyDown("MoveRight"));
			playerMgr.inputMoveUpDown       = (cInput.GetKeyDown("MoveUp"));
			playerMgr.inputMoveDownDown     = (cInput.GetKeyDown("MoveDown"));
			playerMgr.inputRollLeftDown     = (cInput.GetKeyDown("RollLeft"));
			playerMgr.inputRollRightDown    = (cInput.GetKeyDown("RollRight"));
			playerMgr.inputSpinningDown     = (cInput.GetKeyDown("Spinning"));
			playerMgr.inputStopDown         = (cInput.GetKeyDown("Stop"));
			playerMgr.inputToggleSpiderDown = (cInput.GetKeyDown("ToggleSpider"));
			
			// Once keys are let go use these to stop action
			
			playerMgr.inputMoveForwardUp    = (cInput.GetKeyUp("MoveForward"));
			playerMgr.inputMoveBackwardUp   = (cInput.GetKeyUp("MoveBackward"));
			playerMgr.inputMoveLeftUp       = (cInput.GetKeyUp("MoveLeft"));
			playerMgr.inputMoveRightUp      = (cInput.GetKeyUp("MoveRight"));
			playerMgr.inputMoveUpUp         = (cInput.GetKeyUp("MoveUp"));
			playerMgr.inputMoveDownUp       = (cInput.GetKeyUp("MoveDown"));
			playerMgr.inputRollLeftUp       = (cInput.GetKeyUp("RollLeft"));
			playerMgr.inputRollRightUp      = (cInput.GetKeyUp("RollRight"));
			playerMgr.inputSpinningUp       = (cInput.GetKeyUp("Spinning"));
			playerMgr.inputStopUp           = (cInput.GetKeyUp("Stop"));
			playerMgr.inputToggleSpiderUp   = (cInput.GetKeyUp("ToggleSpider"));
			
			
			// Weapons
			
			weaponMgr.inputWeaponSlot1Down  = (cInput.GetKeyDown("WeaponSlot1"));
			weaponMgr.inputWeaponSlot2Down  = (cInput.GetKeyDown("WeaponSlot2"));
			weaponMgr.inputWeaponSlot3Down  = (cInput.GetKeyDown("WeaponSlot3"));
			weaponMgr.inputWeaponSlot4Down  = (cInput.GetKeyDown("WeaponSlot4"));
			// Slot 5 reads the "SelectHeld" binding rather than a WeaponSlot5 name.
			weaponMgr.inputWeaponSlot5Down  = (cInput.GetKeyDown("SelectHeld"));
			weaponMgr.inputReloadDown       = (cInput.GetKeyDown("Reload"));
			
			playerMgr.inputToggleBurstDown  = cInput.GetKeyDown("Burst");
			
			// These two flags belong to menuMgr and its combatMgr but are polled here, so the
			// keyboard-disabled states stop them too, unlike the menu keys in Update.
			menuMgr.inputChallengeReset     = cInput.GetKeyDown("RestartChallenge");
			menuMgr.combatMgr.inputReadyUp  = cInput.GetKeyDown("ReadyUp");
			
			
			weaponMgr.inputWeaponSlotSelectUpDown   = cInput.GetKeyDown("WeaponSlotSelectUp");
			weaponMgr.inputWeaponSlotSelectDownDown = cInput.GetKeyDown("WeaponSlotSelectDown");
			
			
		}
		
		/// <summary>
		/// Fire buttons go through cInput names and are written to both managers through chained
		/// assignment. The look axes come straight from Unity's Input.GetAxis, so rebinding through
		/// cInput does not affect them.
		/// </summary>
		void PlayerMouseInput() {
			
			// Weapons
			
			playerMgr.inputPrimaryFire      = weaponMgr.inputPrimaryFire      = (cInput.GetKey("PrimaryFire"));
			playerMgr.inputSecondaryFire    = weaponMgr.inputSecondaryFire    = (cInput.GetKey("SecondaryFire"));
			
			playerMgr.inputPrimaryFireDown  = weaponMgr.inputPrimaryFireDown  = (cInput.GetKeyDown("PrimaryFire"));
			playerMgr.inputSecondaryFireDown= weaponMgr.inputSecondaryFireDown= (cInput.GetKeyDown("SecondaryFire"));
			
			playerMgr.inputPrimaryFireUp    = weaponMgr.inputPrimaryFireUp    = (cInput.GetKeyUp("PrimaryFire"));
			playerMgr.inputSecondaryFireUp  = weaponMgr.inputSecondaryFireUp  = (cInput.GetKeyUp("SecondaryFire"));
			
			playerMgr.inputMouseX           = Input.GetAxis("Mouse X");
			playerMgr.inputMouseY           = Input.GetAxis("Mouse Y");
			
			
		}		
	
	
}
