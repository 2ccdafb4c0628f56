/*
 * Plays a scripted intro by frame number: for each frame index f it receives, doFrame checks f
 * against fixed frames and then sets named sprite frames, moves the camera and starts or stops
 * sounds. Three shared counters step every 8 frames and drive a looping idle animation. Scripted
 * frames replace the loop inside windows that the loop's range checks leave alone. The field temp
 * is reassigned as the base frame before each timed block. Frame 1300 ends the cutscene.
 */
using UnityEngine;

public class CutsceneIntro : CutsceneBase
{
    public UnityEngine.Camera cam;
    /// <summary>
    /// Wrapping counters for the 3-, 4- and 6-frame loops; each advances once per 8 frames, so a
    /// full loop3 cycle takes 24 frames.
    /// </summary>
    int loop3;
    int loop4;
    int loop6;
    int temp;

    public AudioSource seaSound;
    public AudioSource raftSound;
    public AudioSource forestSound;

    protected override void doFrame (int f)
    {
        //start cam at 0 0
        if (f == 0)
        {
            // Puts the camera at its start position; it moves next only at frame 754 for the crash
            // shake.
            cam.transform.position = new Vector3(0f, 0f, -18.1f);
        }

        //boat wind
        if (f % 8 == 0)
        {
            // The counters increment before they are used, so loop3 is already 1 on frame 0;
            // trace: f=0 gives 1, f=8 gives 2, f=16 gives 3, which wraps to 0.
            loop3++;
            if (loop3 > 2)
                loop3 = 0;

            loop4++;
            if (loop4 > 3)
                loop4 = 0;
            
            loop6++;
            if (loop6 > 5)
                loop6 = 0;
            
            // The range checks keep the loop off scripted frames: Ittle loops up to 312 (320 fails
            // f < 320), holds that frame until the steps at 326-362, then loops frames 10-12 from
            // 368.
            if(f < 320)
                setFrame("Ittle", loop4);

            if(f < 200)
                setFrame("Tippsie", loop4);

            if(f < 200)
                setFrame("TippsieHead", loop3);

            if(f > 367)
                setFrame("Ittle", loop3 + 10);

            setFrame("Ittle2", loop3);
            setFrame("Tippsie2", loop4);

            setFrame("Ittle3", loop6);
            setFrame("Tippsie3", loop6);
        }

        if (f == 0)
        {
            playSound("Sea", 0.85f, false);
            playSound("Raft", 0.85f, false);
            playSound("MusicalCue", 0.45f, false);
        }

        if (f == 200)
            playSound("RaftShiftLight", 0.6f, false);

        // Tippsie and her head leave the loop at 200 and step one frame every 6 frames; the f <
        // 200 checks above stop frame 4 being overwritten on that call.
        if (f == 200)
            setFrame("TippsieHead", 4);
        if (f == 206)
            setFrame("TippsieHead", 5);
        if (f == 212)
            setFrame("TippsieHead", 6);
        if (f == 218)
            setFrame("TippsieHead", 7);

        if (f == 200)
            setFrame("Tippsie", 4);
        if (f == 206)
            setFrame("Tippsie", 5);
        if (f == 212)
            setFrame("Tippsie", 6);
        if (f == 218)
            setFrame("Tippsie", 7);
        if (f == 224)
            setFrame("Tippsie", 8);
        if (f == 230)
            setFrame("Tippsie", 9);

        // Tippsie cycles frames 9-11 from 232 to 336; the f < 344 bound lets frame 12, set at 344,
        // stay.
        if(f % 8 == 0 && f > 230 && f < 344)
                setFrame("Tippsie", 9 + loop3);

        if (f == 326)
            setFrame("Ittle", 4);
        if (f == 332)
            setFrame("Ittle", 5);
        if (f == 338)
            setFrame("Ittle", 6);
        if (f == 340)
            playSound("RaftShift", 0.5f, false);
        if (f == 344)
            setFrame("Ittle", 7);

        if (f == 344)
            setFrame("Tippsie", 12);
        if (f == 350)
            setFrame("Ittle", 8);
        if (f == 356)
            setFrame("Ittle", 9);
        if (f == 362)
            setFrame("Ittle", 10);

        //black
        temp = 650;
        // Black steps through frames 1-8, one every 4 frames from 650 to 678; frame 750 puts it
        // back to 0.
        if (f == temp)
            setFrame("Black", 1);
        if (f == temp + 4)
            setFrame("Black", 2);
        if (f == temp + 8) 
            setFrame("Black", 3);
        if (f == temp + 12)
            setFrame("Black", 4);
        if (f == temp + 16)
            setFrame("Black", 5);
        if (f == temp + 20)
            setFrame("Black", 6);
        if (f == temp + 24)
            setFrame("Black", 7);
        if (f == temp + 28)
            setFrame("Black", 8);

        //collide
        temp = 750;
        // At 750 the fade clears, the sea and raft sounds started on frame 0 stop and the crash
        // plays; the forest sound follows at 765.
        if (f == temp)
        {
            setFrame("Black", 0);
            stopSound("Sea");
            stopSound("Raft");
            playSound("Crash", 0.6f, false);
        }

        if (f == temp + 15)
            playSound("Forest", 0.85f, false);
        
        // Camera shake: every 4 frames from 754 to 774 the camera jumps between x 19.27-19.57 and
        // y ±0.1, then rests at (19.47, 0, -18.1).
        if (f == temp + 4)
            cam.transform.position = new Vector3(19.27f, 0f, -18.1f);
        if (f == temp + 8)
            cam.transform.position = new Vector3(19.47f, 0.1f, -18.1f);
        if (f == temp + 12)
            cam.transform.position = new Vector3(19.37f, -0.1f, -18.1f);
        if (f == temp + 16)
            cam.transform.position = new Vector3(19.57f, 0f, -18.1f);
        if (f == temp + 20)
            cam.transform.position = new Vector3(19.27f, 0f, -18.1f);
        if (f == temp + 24)
            cam.transform.position = new Vector3(19.47f, 0f, -18.1f);

        //boat smash
        temp = 750;
        // Smash plays frames 0, 1, 2, 1, 0 every 3 frames and holds frame 3 from 765.
        if (f == temp)
            setFrame("Smash", 0);
        if (f == temp + 3)
            setFrame("Smash", 1);
        if (f == temp + 6)
            setFrame("Smash", 2);
        if (f == temp + 9)
            setFrame("Smash", 1);
        if (f == temp + 12)
            setFrame("Smash", 0);
        if (f == temp + 15)
            setFrame("Smash", 3);

        temp = 754;
        // Splash1 runs frames 0-9 every 6 frames from 754 to 808, Splash3 runs from 750 and
        // Splash2 from 766, so the three splashes are staggered.
        if (f == temp)
            setFrame("Splash1", 0);
        if (f == temp + 6)
            setFrame("Splash1", 1);
        if (f == temp + 12)
            setFrame("Splash1", 2);
        if (f == temp + 18)
            setFrame("Splash1", 3);
        if (f == temp + 24)
            setFrame("Splash1", 4);
        if (f == temp + 30)
            setFrame("Splash1", 5);
        if (f == temp + 36)
            setFrame("Splash1", 6);
        if (f == temp + 42)
            setFrame("Splash1", 7);
        if (f == temp + 48)
            setFrame("Splash1", 8);
        if (f == temp + 54)
            setFrame("Splash1", 9);

        temp = 766;
        //reset
        if (f == 750)
            setFrame("Splash2", 9);

        if (f == temp )
            setFrame("Splash2", 0);
        if (f == temp + 6)
            setFrame("Splash2", 1);
        if (f == temp + 12)
            setFrame("Splash2", 2);
        if (f == temp + 18)
            setFrame("Splash2", 3);
        if (f == temp + 24)
            setFrame("Splash2", 4);
        if (f == temp + 30)
            setFrame("Splash2", 5);
        if (f == temp + 36)
            setFrame("Splash2", 6);
        if (f == temp + 42)
            setFrame("Splash2", 7);
        if (f == temp + 48)
            setFrame("Splash2", 8);
        if (f == temp + 54)
            setFrame("Splash2", 9);
            
        temp = 750;
        if (f == temp)
            setFrame("Splash3", 0);
        if (f == temp + 6)
            setFrame("Splash3", 1);
        if (f == temp + 12)
            setFrame("Splash3", 2);
        if (f == temp + 18)
            setFrame("Splash3", 3);
        if (f == temp + 24)
            setFrame("Splash3", 4);
        if (f == temp + 30)
            setFrame("Splash3", 5);
        if (f == temp + 36)
            setFrame("Splash3", 6);
        if (f == temp + 42)
            setFrame("Splash3", 7);
        if (f == temp + 48)
            setFrame("Splash3", 8);
        if (f == temp + 54)
            setFrame("Splash3", 9);

        //music
        temp = 900;
        if(f == temp)
        {
            // Halves the volume the seaSound component has at that moment, then plays it.
            seaSound.volume *= 0.5f;
            seaSound.Play();
        }

        //levelStart
        if (f == 1300)
        {
            endCutscene();
        }
    }
}
