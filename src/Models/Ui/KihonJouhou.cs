/*
 * Carries a user's basic profile: the user, instructor and menu identifiers, names, sex, birth
 * date and mail settings. Every field is a string, so the birth date and the receive flags stay as
 * text and must be parsed by whoever reads them.
 */
namespace Torrivan.Models.Ui
{
    public class KihonJouhou
    {
        // ユーザーID
        public string UserId { get; set; }
        // 指導者ID
        public string SidosyaId { get; set; }
        // メニューID
        public string MenuId { get; set; }
        // 氏名(漢字)
        public string UserKanjiSimei { get; set; }
        // 氏名(カナ)
        public string UserKanaSimei { get; set; }
        // 性別
        public string UserSeibetu { get; set; }
        // 生年月日
        public string UserSeinengappi { get; set; }
        // メール受信フラグ(1)
        public string MailaddrJusinflg1 { get; set; }
        // メールアドレス(2)
        public string Mailaddr2 { get; set; }
        // メール受信フラグ(2)
        public string MailaddrJusinflg2 { get; set; }
        // メール受信フラグ(3)
        public string MailaddrJusinflg3 { get; set; }
    }
}
