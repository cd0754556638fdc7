/*
 * Starts one of two game modes: current_mode 0 or 1 activates modes[0], and any other value
 * activates modes[1]. It waits for the end of the frame and then calls startGame, and callers must
 * run it through StartCoroutine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ModeStarter: MonoBehaviour{

    public GameObject[] modes;

    public IEnumerator startModes(){
        if (GlobalManager.current_mode == 0 || GlobalManager.current_mode == 1){
            modes[0].SetActive(true);

            yield return new WaitForEndOfFrame();

            modes[0].GetComponent<FugitiveController>().startGame();
        }
        else {  
            modes[1].SetActive(true);         

            yield return new WaitForEndOfFrame(); 
            
            modes[1].GetComponent<BoomController>().startGame();
        }
    }
}
