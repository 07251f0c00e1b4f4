/*
 * Checks two helpers against independent references. The SQLite helper runs break-point inserts,
 * updates and queries on a copy of the shipped dts.db. The output of SignatureTool.RSAEncrypt is
 * decrypted with BouncyCastle and a freshly generated key pair.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using DataConverter.Core.Common;
using DataConverter.Core.DBHelper;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Encodings;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

namespace DataConverter.Tests
{
    public class SqliteTests
    {
        // SqlLiteTransBLL opens Application.StartupPath\\dts.db, which under `dotnet test` is the SDK's testhost folder,
        // so this runs the BLL's break point statements through SqlLiteHelper on a copy of the dts.db shipped beside the tests.
        [Fact]
        public void BreakPointsAreWrittenAndReadBackInTheShippedDtsDb()
        {
            // Working on a temp copy leaves the shipped database unchanged; the finally block
            // closes and deletes the copy even when an assert fails.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dts.db"), file);
            var db = new SqlLiteHelper { ConnectionString = "Data Source=" + file + ";Emulator=True;Encoding=UTF8;" };
            db.OpenLite();
            try
            {
                Assert.Equal(1, db.ExecuteSql("insert into t_bd_breakpoint(table_no,break_point) values('t_bd_item_info','100')"));
                Assert.Equal(1, db.ExecuteSql("update t_bd_breakpoint set break_point = '200' where table_no = 't_bd_item_info'"));
                // An update that matches no row returns 0 rather than failing.
                Assert.Equal(0, db.ExecuteSql("update t_bd_breakpoint set break_point = '300' where table_no = 't_bd_branch_info'"));
                DataTable dt = db.Query("select * from t_bd_breakpoint");
                Assert.Single(dt.Rows);
                Assert.Equal("200", dt.Rows[0]["break_point"]);
                // Every row of t_bd_table in the shipped file is expected to use the truncate
                // transform.
                Assert.Empty(db.Query("select * from t_bd_table where tranform_type!='truncate'").Rows);
            }
            finally
            {
                db.CloseLite();
                File.Delete(file);
            }
        }

        [Fact]
        public void RsaEncryptIsUndoneByTheMatchingPrivateKey()
        {
            var gen = new RsaKeyPairGenerator();
            // A 1024-bit key gives 128-byte cipher blocks, and PKCS#1 padding leaves room for at
            // most 117 plaintext bytes in each.
            gen.Init(new KeyGenerationParameters(new SecureRandom(), 1024));
            AsymmetricCipherKeyPair pair = gen.GenerateKeyPair();
            string publicKey = Convert.ToBase64String(SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(pair.Public).GetEncoded());
            // In GB2312 this is 6 + 200 + 1 = 207 bytes, more than one block can hold, so the
            // output must span several blocks.
            string content = "[TAG]\n" + new string('码', 100) + "\n";

            byte[] cipher = Convert.FromBase64String(SignatureTool.RSAEncrypt(content, publicKey, "GB2312", false));
            var rsa = new Pkcs1Encoding(new RsaEngine());
            rsa.Init(false, pair.Private);
            // Each 128-byte block is decrypted on its own and the plaintexts are joined in order.
            var plain = Enumerable.Range(0, cipher.Length / 128).SelectMany(i => rsa.ProcessBlock(cipher, i * 128, 128)).ToArray();
            Assert.Equal(content, Encoding.GetEncoding("GB2312").GetString(plain));
        }
    }
}
