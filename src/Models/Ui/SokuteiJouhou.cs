/*
 * Measurement data kept entirely as strings: the start date, the diet and keep periods, the start
 * and goal weights, height, waist and both blood pressures. Even the date and the day counts are
 * strings.
 */
namespace Torrivan.Models.Ui
{
    public class SokuteiJouhou
    {
        // 期間_開始日
        public string GenryoKaisiHiduke { get; set; }
        // 期間_実施期間（日）
        public string GenryoJissiKikan { get; set; }
        // 期間_維持期間
        public string GenryoIjiKikan { get; set; }
        // 開始時体重
        public string KaisiTaiju { get; set; }
        // 身長
        public string Sintyo { get; set; }
        // 腹囲
        public string Fukui { get; set; }
        // 基本情報_最高血圧
        public string SaikouKetuatu { get; set; }
        // 基本情報_最低血圧
        public string SaiteiKetuatu { get; set; }
        // 目標体重
        public string MokuhyoTaiju { get; set; }

    }
}
