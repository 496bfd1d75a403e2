/*
 * Draws a centered launcher window whose contents follow the inherited _guistate. State 0 shows
 * upload progress, 1 offers a Download button, 2 a Close button, and 3 and 4 show download or
 * combining progress; 5 quits the application. Nothing is drawn in the editor.
 */
using System;
using System.Linq;
using UnityEngine;
using Launchie;
using System.Threading;

public class LaunchieGUI1 : LaunchieGUI
{

    void OnGUI()
    {
        if (Application.isEditor)
        {
            return;
        }

        // Centers the window: a 400-wide window on a 1920 screen starts at x 760.
        int win_left = (Screen.width - width) / 2;
        int win_top = (Screen.height - height) / 2;

        GUI.skin.box.wordWrap = true;
        GUI.Box(new Rect(win_left, win_top, width, height), _text);

        if (_guistate == 0)
        {
            //uploading progress
            GUI.Box(new Rect(win_left + 50, win_top + 50, (float)System.Math.Max(12, 2 * _progress), 30), "");
            // The bar drawn before this box grows 2 px per percent with a 12 px minimum, so 50% is
            // 100 px; this full-width box shows the percentage.
            GUI.Box(new Rect(win_left + 50, win_top + 50, width - 100, 30), System.Math.Round(_progress, 2) + "%");
        }
        else if (_guistate == 1)
        {
            //introduce game and suggest starting of the download
            bool res = GUI.Button(new Rect(win_left + 50, win_top + height - 50, width - 100, 30), "Download");
            if (res)
            {
                // The download runs on its own thread so OnGUI keeps drawing; each click starts
                // another thread.
                Thread t = new Thread(new ThreadStart(llogic.DownloadPatch));
                t.Start();
            }
        }
        else if (_guistate == 2)
        {
            //inform that game art patch is up to date and suggest closing this window
            bool res = GUI.Button(new Rect(win_left + 50, win_top + height - 50, width - 100, 30), "Close");
            if (res) { Destroy(base.gameObject); }
        }
        else if (_guistate == 3 || _guistate == 4)
        {
            //downloading / combining progress
            GUI.Box(new Rect(win_left + 50, win_top + height - 50, width - 100, 30), System.Math.Round(_progress, 2) + "%");
            GUI.Box(new Rect(win_left + 50, win_top + height - 50, (float)System.Math.Max(12, 2 * _progress), 30), "");
        }
        else if (_guistate == 5)
        {
            Application.Quit();
        }

    }
}
