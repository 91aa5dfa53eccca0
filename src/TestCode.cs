/*
 * Two static hooks named for pre-load and post-load, both with empty bodies.
 */
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TestCode
{
	public static void DoTestCodePostLoad()
	{

	}

    public static void DoTestCodePreLoad()
	{

	}
}
