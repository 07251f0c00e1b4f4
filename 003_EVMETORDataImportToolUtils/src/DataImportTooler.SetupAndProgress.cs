/*
 * Installs and serves the database side of a staged spreadsheet import. SetupImportModule sends a
 * set of SQL scripts that recreate the helper procedures pr_dropDF, pr_addDF and
 * pr_import_transferdata and prepare the t_toolimport_message table. pr_import_transferdata later
 * works on a staging table whose rows carry ErrorMsg, UUID and oper_date columns: it marks bad
 * rows and copies clean ones into the target table. ClearProgress and ReadUIMessage empty and poll
 * the message table that the screen shows, so they depend on SetupImportModule having created it,
 * while CheckVipIsIsolateMode only reads one system setting.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Security.Cryptography;
using EVMETOR.Core.Data;
using DataConverter.Core;

namespace EVMETOR.DataImportTool.Utils
{
    /// <summary>
    /// Excel文件导入逻辑封装
    /// </summary>
    public partial class DataImportTooler : IDisposable
    {
        /// <summary>
        /// 安装导入模块
        /// </summary>
        public void SetupImportModule()
        {
            // Each script is keyed by its own SQL text and paired with a null parameter array, so
            // every text must differ because Dictionary.Add throws on a duplicate key. Each drop
            // script is added before its create script, and pr_dropDF is added before pr_addDF,
            // which calls it.
            Dictionary<string, DbParameter[]> Sqltxts = new Dictionary<string, DbParameter[]>();
            //删除账套指定的列的默认值
            string Sqltxt = @"if exists(select 1 from sysobjects with(nolock) WHERE id = object_id('pr_dropDF') and type = 'P') begin drop PROCEDURE pr_dropDF end";
            Sqltxts.Add(Sqltxt, null);

            // pr_dropDF returns quietly when the column does not exist. Otherwise it finds the
            // default constraint (xtype 'D') bound to that column through sysconstraints and drops
            // it. When the column has no default, @defname stays null, the concatenated @cmd
            // becomes null, and the procedure returns without running anything.
            Sqltxt = @"CREATE PROCEDURE pr_dropDF(@tab_name varchar(100), @col_name varchar(50))
            as
            begin
	            if not exists(select 1 from syscolumns where id = OBJECT_ID(@tab_name) and name = @col_name)
		            return
		
	            declare 
		            @cmd	varchar(1000),
		            @defname varchar(255)

	            select @defname = name
	            FROM sysobjects so JOIN sysconstraints sc ON so.id = sc.constid
	            WHERE object_name(so.parent_obj) = @tab_name AND so.xtype = 'D' AND 
		              sc.colid = (SELECT colid FROM syscolumns WHERE id = object_id(@tab_name) AND name = @col_name)

	            select @cmd = 'alter table '+ @tab_name+ ' drop constraint '+ @defname
	            if @cmd is null
		            RETURN
	
	            exec (@cmd)
            end";
            Sqltxts.Add(Sqltxt, null);

            //为列新增默认值
            Sqltxt = @"if object_id('pr_addDF', 'P')is not null begin drop PROCEDURE pr_addDF end";
            Sqltxts.Add(Sqltxt, null);
            // pr_addDF also does nothing for a missing column. If the column already has a
            // default, that default's text from syscomments, with all parentheses removed, is
            // compared with @DF. A stored ((0)) becomes 0, so a call with '0' leaves it alone,
            // while a different value is first dropped through pr_dropDF. For char, varchar, nchar
            // and nvarchar columns @DF is wrapped in single quotes. The constraint name is DF_
            // plus the table name from its third character on, so table t_bd_item_info with column
            // item_stock gives DF_bd_item_info_item_stock.
            Sqltxt = @"CREATE PROCEDURE pr_addDF(@tab_name varchar(100), @col_name varchar(50), @DF nvarchar(20)) WITH ENCRYPTION
            as
            begin
	            DECLARE
		            @cmd		varchar(1000),
		            @type		varchar(50),
		            @df_name	nvarchar(100),
		            @value		nvarchar(20)
		
	            if not exists(select 1 from syscolumns with(nolock) where id = OBJECT_ID(@tab_name) and name = @col_name)
		            return
	
	            --如果已存在DF值，则不再处理	
	            SELECT @df_name = so.name 
	              FROM sysobjects so JOIN sysconstraints sc ON so.id = sc.constid
	             WHERE object_name(so.parent_obj) = @tab_name AND so.xtype = 'D' AND 
		               sc.colid = (SELECT colid FROM syscolumns WHERE id = object_id(@tab_name) AND name = @col_name)
	            IF LEN(@df_name) > 0
	            BEGIN
		            SELECT @value = REPLACE(REPLACE(text,'(',''),')','') FROM syscomments where id = object_id(@df_name)
		            IF @value = @DF
			            RETURN
		            ELSE
			            EXEC pr_dropDF @tab_name, @col_name
	            END
						
	            select @type = TYPE_NAME(xtype) from syscolumns where id = object_id(@tab_name) and name = @col_name

	            if @type = 'varchar' or @type = 'char' or @type = 'nchar' or @type = 'nvarchar'
		            set @DF = '''' + @DF + '''' 
	            select @cmd = 'alter table '+ @tab_name+ ' add constraint DF_' + rtrim(substring(@tab_name, 3, 100)) + '_' + @col_name + ' DEFAULT(' + @DF + ') FOR ' + @col_name + ' WITH VALUES'
	            if @cmd is null
		            RETURN
	            exec (@cmd)
            end";
            Sqltxts.Add(Sqltxt, null);

            // Dropping first lets the CREATE below succeed on a database that already holds an
            // earlier copy of the procedure.
            Sqltxt = @"if object_id('pr_import_transferdata', 'P')is not null begin drop PROCEDURE pr_import_transferdata end";
            Sqltxts.Add(Sqltxt, null);

            // The procedure counts every row of @srcTable, and when there are none it sets @msg
            // and returns 0. It then reads the non-identity primary key columns of @destTable from
            // v_sys_DataDict. For keys k1 and k2 this gives @Fields 'k1,k2' and @OnFilter ' a.k1 =
            // b.k1 AND a.k2 = b.k2' once the leading comma and AND are cut off. Later steps touch
            // only rows whose oper_date, in CONVERT style 120 with slashes turned into dashes,
            // equals @oper_date. Unknown codes are replaced with fixed ones. When any key columns
            // exist, a row gets ErrorMsg text if it repeats a key within the batch (every row
            // after the first by ROW_NUMBER) or matches an existing target row.
            Sqltxt = @"CREATE PROCEDURE pr_import_transferdata (@srcTable varchar(1000), @destTable varchar(1000), @oper_date varchar(20), @msg nvarchar(1000) OUTPUT)
            AS 
            BEGIN	
	
	            DECLARE @RowCount INT , @Select NVARCHAR(2000)
	            SET @RowCount = 0
	            SET @Select = 'SELECT @RowCount = ISNULL(COUNT(0), 0) FROM ' + @srcTable
	            EXEC sys.sp_executesql @Select, N'@RowCount INT OUTPUT' ,@RowCount OUTPUT
	            IF @RowCount = 0
	            BEGIN
		            set @msg = '导入取消：没有要导入的数据！'
		            SELECT 0
		            RETURN
	            END
	            --1,准备临时表查询导入目标表的主键列
	            IF EXISTS(select * from tempdb.dbo.sysobjects where id = object_id(N'tempdb.dbo.#temp_pk') and type='U')
	            BEGIN
		            DROP TABLE #temp_pk
	            END

	            CREATE TABLE #temp_pk(TableId INT NOT NULL, ColumnName VARCHAR(200), SqlType VARCHAR(100))

	            DECLARE @PK VARCHAR(50), @Fields VARCHAR(1000)	/* 目标表的主键字段 */, @OnFilter VARCHAR(1000)		/* 交叉查询与目标表主键重复数据的筛选条件 */
	            SET @Fields = ''
	            SET @OnFilter = ''

	            SET @Select = 'INSERT INTO #temp_pk SELECT TableId,ColumnName,SqlType  FROM dbo.v_sys_DataDict WHERE TableName = ''' + @destTable + ''' AND IsPrimaryKey = 1 AND IsIdentity = 0'					--目标表的标识列忽略导入,不需要检查重复'
	            EXEC sys.sp_executesql @Select
	            DECLARE cursor_select_primarykey CURSOR FOR SELECT ColumnName FROM #temp_pk
	            OPEN cursor_select_primarykey
	            FETCH cursor_select_primarykey INTO @PK
	            WHILE @@FETCH_STATUS = 0
	            BEGIN
		            SET @Fields = @Fields + ',' + @PK
		            SET @OnFilter = @OnFilter + ' AND a.' +@PK + ' = b.' + @PK
		            FETCH NEXT FROM cursor_select_primarykey INTO @PK
	            END
	            CLOSE cursor_select_primarykey
	            DEALLOCATE cursor_select_primarykey
	            IF SUBSTRING(@Fields, 1, 1) = ','
	            BEGIN
		            SET @Fields = SUBSTRING(@Fields, 2, LEN(@Fields) - 1)
	            END
	            IF SUBSTRING(@OnFilter, 2, 3) = 'AND'
	            BEGIN
		            SET @OnFilter = SUBSTRING(@OnFilter, 5, LEN(@OnFilter) - 3)
	            END

	            --2,添加错误消息列和标记列
	            --DECLARE @Alter NVARCHAR(MAX)	
	            --SET @Alter = 'IF EXISTS (SELECT * FROM dbo.v_sys_DataDict WHERE TableName = '''+ @srcTable+
		        --    ''' AND ColumnName = ''ErrorMsg'') BEGIN ALTER TABLE '+ @srcTable+' DROP COLUMN ErrorMsg END ALTER TABLE ' + @srcTable + ' ADD ErrorMsg NVARCHAR(2000)'
	            --EXEC sys.sp_executesql @Alter
	            --SET @Alter = 'IF EXISTS (SELECT * FROM dbo.v_sys_DataDict WHERE TableName = '''+ @srcTable+
		        --    ''' AND ColumnName = ''UUID'') BEGIN ALTER TABLE '+ @srcTable+' DROP COLUMN UUID END ALTER TABLE ' + @srcTable + ' ADD UUID UNIQUEIDENTIFIER'
	            --EXEC sys.sp_executesql @Alter
	
	            --SET @Alter = 'UPDATE ' + @srcTable +' SET UUID = NEWID()'
	            --EXEC sys.sp_executesql @Alter

                --2, 填充默认数据
	            DECLARE @Update NVARCHAR(MAX)
                IF LOWER(@destTable) = 't_bd_item_info'
                BEGIN
                    --不存在的类别更新为:其它类别
                    SET @Update = 'UPDATE '+ @srcTable + ' SET item_clsno = ''LB'' WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), ''/'', ''-'') = REPLACE(@oper_date, ''/'', ''-'') AND item_clsno NOT IN(SELECT item_clsno FROM t_bd_item_cls)'
                    EXEC sys.sp_executesql @Update, N'@oper_date varchar(20)', @oper_date
                    --不存在的品牌更新为:其它品牌
                    SET @Update = 'UPDATE '+ @srcTable + ' SET item_brand = ''PP'' WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), ''/'', ''-'') = REPLACE(@oper_date, ''/'', ''-'') AND item_brand NOT IN(SELECT item_brand FROM t_bd_item_brand)'
                    EXEC sys.sp_executesql @Update, N'@oper_date varchar(20)', @oper_date
                END
                IF LOWER(@destTable) = 't_bd_supcust_info'
                BEGIN
                    --不存在的区域更新为:系统默认区域
                    DECLARE @DefaultRegion VARCHAR(20)
                    IF LOWER(@srcTable) = 'temp_supplier' --供应商区域存在t_bd_supcust_cls表中  supcust_flag为S
                        BEGIN 
                        SET @DefaultRegion = 'QY' 
                        SET @Update = 'UPDATE '+ @srcTable + ' SET supcust_clsno = ''' + @DefaultRegion + ''' WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), ''/'', ''-'') = REPLACE(@oper_date, ''/'', ''-'') AND supcust_clsno NOT IN(SELECT supcust_clsno FROM t_bd_supcust_cls  WHERE supcust_flag=''S'')' 
                        END
                    IF LOWER(@srcTable) = 'temp_customer'  --客户区域存在t_bd_supcust_cls表中  supcust_flag为C
                        BEGIN 
                        SET @DefaultRegion = '00' 
                        SET @Update = 'UPDATE '+ @srcTable + ' SET supcust_clsno = ''' + @DefaultRegion + ''' WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), ''/'', ''-'') = REPLACE(@oper_date, ''/'', ''-'') AND supcust_clsno NOT IN(SELECT supcust_clsno FROM t_bd_supcust_cls WHERE supcust_flag=''C'')' 
                        END 
                    EXEC sys.sp_executesql @Update, N'@oper_date varchar(20)', @oper_date
                END


	            --3,检查导入的数据源有没有主键重复数据
                IF @Fields <> ''
	            BEGIN		
	                SET @Update = 'UPDATE ' + @srcTable + ' SET ErrorMsg = ISNULL(ErrorMsg, '''') + ''导入数据重复'' WHERE UUID IN (SELECT UUID FROM ( SELECT ROW_NUMBER() OVER(PARTITION BY ' + @Fields + ' ORDER BY ' + @Fields + 
		                ') AS RowId, ' + @Fields + ',UUID FROM ' + @srcTable + ' WHERE REPLACE(CONVERT(VARCHAR(20), oper_date, 120), ''/'', ''-'') = REPLACE(@oper_date, ''/'', ''-'')) AS t WHERE t.RowId > 1)'
	                EXEC sys.sp_executesql @Update, N'@oper_date varchar(20)', @oper_date
                END

	            --4,检查导入的数据有没有与目标表中主键重复的数据
                IF @Fields <> ''
	            BEGIN	
	                SET @Update = 'UPDATE ' + @srcTable+ ' SET ErrorMsg = ISNULL(ErrorMsg, '''') + ''导入数据与系统已有数据重复'' WHERE UUID IN (SELECT a.UUID FROM ' + @srcTable + ' a INNER JOIN ' + @destTable + ' b ON ' + @OnFilter+ ') AND REPLACE(CONVERT(VARCHAR(20), oper_date, 120), ''/'', ''-'') = REPLACE(@oper_date, ''/'', ''-'')'
	                EXEC sys.sp_executesql @Update, N'@oper_date varchar(20)', @oper_date
                END
	
	            --5,源检查数据格式('datetime','int','decimal',等几种类型)
	            DECLARE @ColumnName VARCHAR(300), @IsNullable INT, @DefaultValue VARCHAR(100), @SqlType VARCHAR(100), @Size INT, @Precision INT, @Scale INT, @IsPrimaryKey INT, @Insert NVARCHAR(MAX)
	            SET @Insert = ''
	            SET @Fields = ''
	            DECLARE cursor_check_datatype CURSOR FOR 
	            SELECT ColumnName, IsNullable, DefaultValue, SqlType, Size, [Precision], Scale, IsPrimaryKey FROM dbo.v_sys_DataDict WHERE TableName = @destTable 
		            --AND SqlType IN('datetime','date','time','datetime2','smalldatetime','int','decimal','smallint','real','float','numeric','tinyint','bigint') 
		            AND ColumnName IN(SELECT ColumnName FROM dbo.v_sys_DataDict WHERE TableName = @srcTable)
	            OPEN cursor_check_datatype
	            FETCH cursor_check_datatype INTO @ColumnName, @IsNullable, @DefaultValue, @SqlType, @Size, @Precision, @Scale, @IsPrimaryKey
	            WHILE @@FETCH_STATUS = 0
	            BEGIN
		            --IF @IsPrimaryKey = 1										            --删除空主键数据(由C#检查)
		            --BEGIN
			        --    SET @Update = 'UPDATE ' + @srcTable +' SET ErrorMsg = ISNULL(ErrorMsg, '''') + ''主键列：[' + @ColumnName + '] 不能为空！'' WHERE UUID IN ( SELECT UUID FROM ' + @srcTable + ' WHERE '+ @ColumnName + ' IS NULL OR ' + @ColumnName + ' = '''') AND REPLACE(CONVERT(VARCHAR(20), oper_date, 120), ''/'', ''-'') = REPLACE(@oper_date, ''/'', ''-'')'
			        --    EXEC sys.sp_executesql @Update, N'@oper_date varchar(20)', @oper_date
		            --END
		            --IF @IsNullable = 0 AND @DefaultValue = '' AND @IsPrimaryKey = 0		--不可空并且没有默认值的字段(由C#检查)
		            --BEGIN
			        --    SET @Update = 'UPDATE ' + @srcTable +' SET ErrorMsg = ISNULL(ErrorMsg, '''') + ''数据不完整：[' + @ColumnName + '] 列不能为空！'' WHERE UUID IN ( SELECT UUID FROM ' + @srcTable + ' WHERE '+ @ColumnName + ' IS NULL) AND REPLACE(CONVERT(VARCHAR(20), oper_date, 120), ''/'', ''-'') = REPLACE(@oper_date, ''/'', ''-'')'
			        --    EXEC sys.sp_executesql @Update, N'@oper_date varchar(20)', @oper_date
		            --END

		            IF (@SqlType = 'datetime' OR  @SqlType = 'date' OR @SqlType = 'time' OR @SqlType = 'datetime2' OR @SqlType = 'smalldatetime' ) AND @IsNullable = 0
		            BEGIN														--日期类型检查
			            SET @Update = 'UPDATE ' + @srcTable +' SET ErrorMsg = ISNULL(ErrorMsg, '''') + ''数据类型不正确：[' + @ColumnName + '] 列不是正确的日期格式！'' WHERE UUID IN ( SELECT UUID FROM ' + @srcTable + ' WHERE ISDATE(' + @ColumnName + ') = 0 ) AND REPLACE(CONVERT(VARCHAR(20), oper_date, 120), ''/'', ''-'') = REPLACE(@oper_date, ''/'', ''-'')'
			            EXEC sys.sp_executesql @Update, N'@oper_date varchar(20)', @oper_date			
		            END
		            IF (@SqlType = 'int' OR  @SqlType = 'decimal' OR @SqlType = 'smallint' OR @SqlType = 'real' OR @SqlType = 'float' OR @SqlType = 'numeric' OR @SqlType = 'tinyint' OR @SqlType = 'bigint') 
		            BEGIN														
                        IF( @IsNullable = 0)
                        BEGIN
			                SET @Update = 'UPDATE ' + @srcTable +' SET ErrorMsg = ISNULL(ErrorMsg, '''') + ''数据类型不正确：[' + @ColumnName + '] 列不是正确的数字格式！'' WHERE UUID IN ( SELECT UUID FROM ' + @srcTable + ' WHERE ISNUMERIC(' + @ColumnName + ') = 0 ) AND REPLACE(CONVERT(VARCHAR(20), oper_date, 120), ''/'', ''-'') = REPLACE(@oper_date, ''/'', ''-'')'
			                EXEC sys.sp_executesql @Update, N'@oper_date varchar(20)', @oper_date
                        END
                        ELSE --jdoe如果允许为空则 值为空格转NULL，非数据型则报错。
                        BEGIN
							SET @Update = 'UPDATE ' + @srcTable +' SET ' + @ColumnName + '=NULL WHERE UUID IN ( SELECT UUID FROM ' + @srcTable + ' WHERE ISNUMERIC(' + @ColumnName + ') = 0 and rtrim(' + @ColumnName + ')='''' ) AND REPLACE(CONVERT(VARCHAR(20), oper_date, 120), ''/'', ''-'') = REPLACE(@oper_date, ''/'', ''-'')'
                            SET @Update = @Update + '   '+  'UPDATE ' + @srcTable +' SET ErrorMsg = ISNULL(ErrorMsg, '''') + ''数据类型不正确：[' + @ColumnName + '] 列不是正确的数字格式！'' WHERE UUID IN ( SELECT UUID FROM ' + @srcTable + ' WHERE ISNUMERIC(' + @ColumnName + ') = 0 and rtrim(' + @ColumnName + ')!='''') AND REPLACE(CONVERT(VARCHAR(20), oper_date, 120), ''/'', ''-'') = REPLACE(@oper_date, ''/'', ''-'')'
							EXEC sys.sp_executesql @Update, N'@oper_date varchar(20)', @oper_date

                        END
		            END
		
		            SET @Fields = @Fields + ', ' + @ColumnName
		            IF (@SqlType = 'char' OR @SqlType = 'nvarchar' OR @SqlType = 'nchar' OR @SqlType = 'varchar')		                        --存在长度的类型
		            BEGIN
			            SET @Insert = @Insert + ', CONVERT(' + @SqlType + '(' + CONVERT(VARCHAR(10), @Size) + '), ' + @ColumnName + ') AS ' + @ColumnName
		            END
		            ELSE IF (@SqlType = 'numeric' OR @SqlType = 'decimal')																				--存在精度的类型
		            BEGIN
			            SET @Insert = @Insert + ', CONVERT(' + @SqlType + '(' + CAST(@Precision AS VARCHAR(10)) + ', ' + CAST(@Scale AS VARCHAR(10))+ '), ' + @ColumnName + ') AS ' + @ColumnName
		            END
		            ELSE																																--其它类型
		            BEGIN
			            SET @Insert = @Insert + ', CONVERT(' + @SqlType + ', ' + @ColumnName + ') AS ' + @ColumnName
		            END
		            FETCH NEXT FROM cursor_check_datatype INTO @ColumnName, @IsNullable, @DefaultValue, @SqlType, @Size, @Precision, @Scale, @IsPrimaryKey
	            END
	            CLOSE cursor_check_datatype
	            DEALLOCATE cursor_check_datatype

	            IF SUBSTRING(@Insert, 1, 1) = ','
	            BEGIN
		            SET @Insert = SUBSTRING(@Insert, 2, LEN(@Insert) - 1)
	            END
	            IF SUBSTRING(@Fields, 1, 1) = ','
	            BEGIN
		            SET @Fields = SUBSTRING(@Fields, 2, LEN(@Fields) - 1)
	            END
	
	            --6,导入数据到正式表
	            SET @Insert = 'INSERT INTO ' + @destTable + ' ( ' + @Fields +' ) SELECT ' + @Insert + ' FROM ' + @srcTable + ' WHERE ISNULL(ErrorMsg, '''') = '''' AND REPLACE(CONVERT(VARCHAR(20), oper_date, 120), ''/'', ''-'') = REPLACE(@oper_date, ''/'', ''-'')'	
	            EXEC sys.sp_executesql @Insert, N'@oper_date varchar(20)', @oper_date
	            SET @RowCount = @@ROWCOUNT

                ---220619-1261395 联营不管理库存
				IF LOWER(@destTable) = 't_bd_item_info'
				begin
				    update  t_bd_item_info 
				    set   item_stock = '0'
				    from  temp_t_bd_item_info t,t_bd_supcust_info s
				    WHERE ISNULL(t.ErrorMsg, '') = '' AND REPLACE(CONVERT(VARCHAR(20), t.oper_date, 120), '/', '-') = REPLACE(@oper_date, '/', '-')
				    and   t_bd_item_info.item_no = t.item_no
                    and   t_bd_item_info.main_supcust = s.supcust_no
				    and   s.supcust_flag = 'S' and s.sale_way = 'C'
				end


	            SELECT @RowCount
            END";
            // Each destination column that also exists in the source is checked next. Non-nullable
            // date columns that fail ISDATE and numeric columns that fail ISNUMERIC get ErrorMsg
            // text. For nullable numeric columns, blank values are first set to NULL in the same
            // batch, so those rows are not flagged. Each column is also added to the INSERT as a
            // CONVERT to its target type: nvarchar of size 50 gives CONVERT(nvarchar(50), col) AS
            // col, and decimal 18,2 gives CONVERT(decimal(18, 2), col). Only rows with an empty
            // ErrorMsg are inserted. For t_bd_item_info, item_stock is then set to '0' for the
            // rows in temp_t_bd_item_info whose main supplier has supcust_flag 'S' and sale_way
            // 'C'. The procedure returns the number of rows inserted.
            Sqltxts.Add(Sqltxt, null);


            // If the message table already exists, only its rows are cleared; otherwise it is
            // created. The identity flow_id gives every message an increasing number, which
            // ReadUIMessage uses as a read position.
            Sqltxt = @"if exists (select 1 from sysobjects with(nolock) where object_id('t_toolimport_message') = id)
 begin 
   truncate table t_toolimport_message
 end
 else 
 begin 
	CREATE TABLE [dbo].[t_toolimport_message](
		[flow_id] [bigint] IDENTITY(1,1) NOT NULL,
		[message] [varchar](8000) NULL,
	 CONSTRAINT [PK_t_toolimport_message] PRIMARY KEY CLUSTERED 
	(
		[flow_id] ASC
	)WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]
	) ON [PRIMARY]
end";
            Sqltxts.Add(Sqltxt, null);
            try
            {
                _dbHelper.ExecuteNonQuery(Sqltxts, 60);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns true only when the Vip_Offline_Key setting in t_sys_system has a non-blank
        /// value.
        /// </summary>
        public bool CheckVipIsIsolateMode()
        {
            string Sqltxt = "select sys_var_value from t_sys_system with(nolock) where sys_var_id ='Vip_Offline_Key'";
            object lockValue = _dbHelper.ExecuteQueryAsSingle(Sqltxt, CommandType.Text);
            // A null result and a value that trims to an empty string both count as not set and
            // give false.
            if (lockValue == null || lockValue.ToString().Trim() == string.Empty)
            {
                return false;
            }

            return true;
        }
        #region 进度监控
        /// <summary>
        /// 清除导出文化中日志
        /// </summary>
        public string ClearProgress()
        {
            try
            {
                // TRUNCATE also resets the identity seed, so flow_id starts again at 1 and a
                // reader polling from an old index has to go back to 0.
                _dbHelper.ExecuteNonQuery("truncate table t_toolimport_message", CommandType.Text);
                return "";
            }
            catch (Exception ex)
            {
                // An empty string means success. A failure returns the text "error" followed by
                // the exception message, and nothing is thrown.
                return "error" + ex.Message;
            }
        }
        /// <summary>
        /// 从数据库中读取导出日志供界面显示
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public DataTable ReadUIMessage(int index)
        {
            try
            {
                // The caller passes the highest flow_id it has already shown, so each call returns
                // only the messages added since then. Because index is an int, only a number is
                // formatted into the SQL.
                return _dbHelper.ExecuteQueryAsDataTable(string.Format("select * from t_toolimport_message with(nolock) where flow_id > {0}", index), CommandType.Text);
            }
            catch (Exception ex)
            {
                // On failure the exception text goes to WriteUIMessage and null is returned, so
                // callers must check for null before using the table.
                WriteUIMessage("读ReadUIMessage出错" + ex.ToString());
                return null;
            }
        }
        #endregion
    }
}
