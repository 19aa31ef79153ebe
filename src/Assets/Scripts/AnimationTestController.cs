/*
 * Steps an Animator through four cumulative states with E and Q. State 0 sets constructed,
 * connected and satisfied all to false, and each higher state turns one more on in that order.
 * constructionDirection is set to 1 or -1 before each change.
 */
using System;
using UnityEngine;

public class AnimationTestController : MonoBehaviour
{
    private int currentIndex;
    private Animator _animator;

    void Awake()
    {
        _animator = GetComponent<Animator>();
    }

    void Start()
    {
        SetState();
    }

    void SetState()
    {
        // The clamped index is stored back, so extra presses past either end change nothing; after
        // many E presses, one Q returns to state 2.
        currentIndex = Math.Max(currentIndex, 0);
        currentIndex = Math.Min(currentIndex, 3);
        Debug.Log(currentIndex);
        switch  (currentIndex)
        {
            case 0:
            {
                _animator.SetBool("constructed", false);
                _animator.SetBool("connected", false);
                _animator.SetBool("satisfied", false);
                break;
            }
            case 1:
            {
                _animator.SetBool("constructed", true);
                _animator.SetBool("connected", false);
                _animator.SetBool("satisfied", false);
                break;
            }
            case 2:
            {
                _animator.SetBool("constructed", true);
                _animator.SetBool("connected", true);
                _animator.SetBool("satisfied", false);
                break;
            }
            case 3:
            {
                _animator.SetBool("constructed", true);
                _animator.SetBool("connected", true);
                _animator.SetBool("satisfied", true);
                break;
            }
        }
    }
    
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.E))
        {
            currentIndex += 1;
            _animator.SetFloat("constructionDirection", 1.0f);
            SetState();
        }
        if (Input.GetKeyDown(KeyCode.Q))
        {
            currentIndex -= 1;
            _animator.SetFloat("constructionDirection", -1.0f);
            SetState();
        }
    }
}
