/*
 * Lists the reachable endings, plus NONE and the NUM count.
 */
namespace DRAVOVIA
{
    public enum EndingType
    {
        KANA = 0,
        RIN,
        MIUKA,
        HAREM,
        BAD_LONELY,
        BAD_DEBT,
        GENERIC,    //最初のペアシートから和代以外とずっとお出かけ
        NONE,
        NUM         
    }
}
