namespace GARDENIA.UI
{
    public delegate string GetLabelDelegate(short index);

    public delegate short CalcIndexFromEditTextDelegate(string text);
}
