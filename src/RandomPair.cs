/*
 * Pairs an option with an integer weight, which defaults to 1.
 */
using System;

[Serializable]
public class RandomPair<T> {
    public T Option;
    public int Weight = 1;
    public RandomPair() { }
    public RandomPair(T a_option, int a_weight = 1) {
        Option = a_option;
        Weight = a_weight;
    }
}
