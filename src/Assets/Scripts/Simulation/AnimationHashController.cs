/*
 * Converts a fixed list of animator parameter and state names into the integer hashes Unity's
 * Animator uses, caching them in a static dictionary. Init fills the cache and must run before any
 * GetHashID call, which only looks hashes up and never computes them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Simulation
{
    public class AnimationHashController
    {
        /// <summary>
        /// Every name here becomes a key in s_hashMap, so each must be unique or Init will throw on
        /// Dictionary.Add.
        /// </summary>
        private static string[] s_animationtriggers = new[] { "plyr_motion",
        "plyr_defeated1",
        "plyr_defeated2",
        "plyr_fall",
        "plyr_bicycle_kick",
        "plyr_throw_in",
        "plyr_penalty_kick",
        "plyr_free_kick",
        "plyr_celebrate1",
        "plyr_celebrate2",
        "plyr_celebrate3",
        "plyr_celebrate4",
        "plyr_turn45_l",
        "plyr_turn90_l",
        "plyr_turn135_l",
        "plyr_turn180_l",
        "plyr_turn45_r",
        "plyr_turn90_r",
        "plyr_turn135_r",
        "plyr_turn180_r",
        "plyr_tackle_long",
        "plyr_tackle_short",
        "plyr_slide_tackle",
        "plyr_tackle_run_right",
        "plyr_tackle_run_left",
        "plyr_strike_l",
        "plyr_strike_r",
        "plyr_header",
        "plyr_trick_l",
        "plyr_trick_r",
        "plyr_dribble",
        "plyr_control_l",
        "plyr_control_outside_l",
        "plyr_control_r",
        "plyr_control_outside_r",
        "plyr_stun_pass_l",
        "plyr_pass_l",
        "plyr_pass_r",
        "plyr_stun_pass_r",
        "gkp_motion",
        "gkp_dive_high_l",
        "gkp_dive_low_l",
        "gkp_short_dive_high_l",
        "gkp_short_dive_low_l",
        "gkp_short_catch_l",
        "gkp_dive_high_r",
        "gkp_dive_low_r",
        "gkp_short_dive_high_r",
        "gkp_short_dive_low_r",
        "gkp_short_catch_r",
        "gkp_high_save",
        "gkp_roll_ball",
        "gkp_throw_in",
        "gkp_goal_kick_l",
        "gkp_goal_kick_r",
        "gkp_motion_with_ball",
        "ss_gkp_active"};

        /// <summary>
        /// Shared by all callers and empty until Init runs.
        /// </summary>
        private static Dictionary<string, int> s_hashMap = new Dictionary<string, int>();

        public static void Init()
        {
            // Clearing first lets Init be called again without duplicate-key exceptions.
            s_hashMap.Clear();

            foreach (string key in s_animationtriggers)
            {
                // Animator.StringToHash gives the same int for the same string, so cached values
                // match what the Animator expects.
                s_hashMap.Add(key, Animator.StringToHash(key));
            }
        }

        public static int GetHashID(string key)
        {
            // Throws KeyNotFoundException if the name is not in the list or Init has not run yet.
            return s_hashMap[key];
        }
    }
}
